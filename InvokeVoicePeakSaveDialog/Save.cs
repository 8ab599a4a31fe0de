/*
 * Drives the VOICEPEAK window through UI Automation to open its export dialog. It finds the main
 * window of a process named "voicepeak", invokes the "ファイル" button, then the "出力" menu item, then
 * the "出力" button. Before each search it looks up the window handle again and builds a new root
 * element from it. Execute returns -1 when no window is found and 0 otherwise, whether or not each
 * control was found.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace InvokeVoicePeakSaveDialog
{
    public class Save
    {
        /// <summary>
        /// Scans every running process up to twice, 100 ms apart, and returns the main window
        /// handle of a "voicepeak" process, or IntPtr.Zero if none has a window; with several
        /// matches the last one enumerated wins.
        /// </summary>
        private IntPtr GetVoicePeakhWnd()
        {
            IntPtr voicePeak = IntPtr.Zero;
            int retryCount = 2;
            int retryInterval = 100;

            for (int i = 0; i < retryCount; i++)
            {
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
                {
                    if (p.MainWindowHandle != IntPtr.Zero && p.ProcessName.Equals("voicepeak"))
                    {
                        voicePeak = p.MainWindowHandle;
                    }
                }

                if (voicePeak != IntPtr.Zero)
                    break;

                // Sleeps only between attempts, so a miss blocks the calling thread for at most
                // one 100 ms wait.
                if (i < retryCount - 1)
                    System.Threading.Thread.Sleep(retryInterval);
            }

            return voicePeak;
        }

        public async Task<Object> Execute(String savePoint)
        {
            // VOICEPEAKのメインウィンドウを取得
            IntPtr voicePeak = GetVoicePeakhWnd();

            if (voicePeak == IntPtr.Zero)
            {
                return -1;
            }

            AutomationElement element = AutomationElement.FromHandle(voicePeak);

            // ファイルメニューを押す
            TreeScope scope = TreeScope.Element | TreeScope.Descendants;
            // Element|Descendants searches the whole subtree including the root itself; the first
            // button whose name is exactly "ファイル" is invoked and the loop stops there.
            foreach (AutomationElement e in element.FindAll(scope, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button)))
            {
                if (e.Current.Name != null && e.Current.Name.Equals("ファイル"))
                {
                    (e.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern).Invoke();
                    break;
                }
            }

            voicePeak = GetVoicePeakhWnd();
            element = AutomationElement.FromHandle(voicePeak);
            // 出力をクリック
            foreach (AutomationElement e in element.FindAll(scope, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.MenuItem)))
            {
                if (e.Current.Name != null && e.Current.Name.Equals("出力"))
                {
                    (e.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern).Invoke();
                    break;
                }
            }

            voicePeak = GetVoicePeakhWnd();
            element = AutomationElement.FromHandle(voicePeak);
            // 出力ボタンを押す
            foreach (AutomationElement e in element.FindAll(scope, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button)))
            {
                if (e.Current.Name != null && e.Current.Name.Equals("出力"))
                {
                    (e.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern).Invoke();
                    break;
                }
            }

            return 0;
        }
    }
}
