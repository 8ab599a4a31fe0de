/*
 * Finds the main window of a running process named "voicepeak" and presses its buttons through
 * Windows UI Automation, matching each button by its help text. Execute gets the window handle,
 * collects every Button element under it once, optionally invokes one button when moveCursor is 1,
 * and then invokes a second button from the same collection.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace PlayVoicePeak
{
    public class Play
    {
        /// <summary>
        /// Scans all processes up to twice, 100 ms apart, keeping the last matching handle seen in
        /// a pass; returns IntPtr.Zero when no "voicepeak" process has a main window.
        /// </summary>
        private IntPtr GetVoicePeakhWnd()
        {
            IntPtr voicepeakHwnd = IntPtr.Zero;
            int retryCount = 2;     // Number of retries (adjust as needed)
            int retryDelay = 100;    // Delay in milliseconds before retrying
            for (int i = 0; i < retryCount; i++)
            {
                Process[] processes = Process.GetProcesses();
                foreach (Process process in processes)
                {
                    // Processes with a zero main window handle are skipped, because there would be
                    // no window to use as the automation root.
                    if (process.MainWindowHandle != IntPtr.Zero && process.ProcessName.Equals("voicepeak"))
                    {
                        voicepeakHwnd = process.MainWindowHandle;
                    }
                }

                if (voicepeakHwnd != IntPtr.Zero)
                {
                    break;
                }
                else if (i < retryCount - 1) // Don’t sleep after the last attempt
                {
                    System.Threading.Thread.Sleep(retryDelay);
                }
            }
            return voicepeakHwnd;
        }
        /// <summary>
        /// Returns -1 when no window is found and 0 otherwise, including when neither button
        /// matched.
        /// </summary>
        public async Task<object> Execute(int moveCursor)
        {
            IntPtr hWnd = GetVoicePeakhWnd();
            if (hWnd == IntPtr.Zero)
            {
                return -1;
            }
            AutomationElement rootElement = AutomationElement.FromHandle(hWnd);
            // Element is included so the root itself can match, as well as everything below it.
            TreeScope descendants = TreeScope.Element | TreeScope.Descendants;
            AutomationElementCollection buttons = rootElement.FindAll(descendants, new PropertyCondition(
                                                                   AutomationElement.ControlTypeProperty,
                                                                   ControlType.Button));
            // Any value other than 1 skips this step.
            if (moveCursor == 1 )
            {
                foreach (AutomationElement button in buttons)
                {
                    // The null check comes before Equals, so buttons without help text are passed
                    // over; only the first match is invoked.
                    if (button.Current.HelpText != null && button.Current.HelpText.Equals("先頭に移動"))
                    {
                        var invPattern = button.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;
                        invPattern.Invoke();
                        break;
                    }
                }
            }

            // Searches the same collection gathered before the optional invoke rather than
            // querying the window again.
            foreach (AutomationElement button in buttons)
            {
                if (button.Current.HelpText != null && button.Current.HelpText.Equals("再生"))
                {
                    var invPattern = button.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern; 
                    invPattern.Invoke();
                    break;
                }

            }
            return 0;
        }
    }
}
