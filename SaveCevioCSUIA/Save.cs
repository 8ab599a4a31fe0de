/*
 * Drives an already open save dialog of another desktop program through UI Automation, in order to
 * save a file under a chosen name. GetCevioCShWnd finds that program's main window by process
 * name, and Execute then waits for the dialog's text box. Execute rewrites the file name there,
 * optionally replacing a leading 14-digit stamp with the caller's own. It presses the save button,
 * then watches for a progress bar to judge when saving has finished. Execute returns 1 for success
 * and -1 when the window or text box cannot be found.
 */
using System;
using System.Threading.Tasks;

using System.Diagnostics;
using System.Threading;

using System.Windows.Automation;


namespace SaveCevioCSUIA
{
    public class Save
    {


        /// <summary>
        /// Scans all processes up to twice, 5 ms apart; if several match, the last one seen wins.
        /// Returns IntPtr.Zero when none has a main window.
        /// </summary>
        private IntPtr GetCevioCShWnd()
        {
            IntPtr cevioCsHandle = IntPtr.Zero;
            int maxRetries = 2;
            int sleepTimeMs = 5;

            for (int i = 0; i < maxRetries; i++)
            {
                foreach (Process process in Process.GetProcesses())
                {

                    if (process.MainWindowHandle != IntPtr.Zero && process.ProcessName.Equals("CeVIO Creative Studio"))
                    {

                        cevioCsHandle = process.MainWindowHandle;
                    }
                }

                if (cevioCsHandle != IntPtr.Zero)
                {
                    break; // ハンドル取得成功
                }

                if (i < maxRetries - 1) // 最後のトライ以外は待機
                {
                    Thread.Sleep(sleepTimeMs);
                }

            }
            return cevioCsHandle;

        }


        /// <summary>
        /// Contains no await, so all of it runs synchronously before the task is returned.
        /// </summary>
        public async Task<object> Execute(dynamic input)
        {

            string path = (string)input.path;
            string now = (string)input.now;
            int attachDatetime = (int)input.attachDatetime;

            IntPtr handle = GetCevioCShWnd();

            if (handle == IntPtr.Zero) { return -1; }

            AutomationElement window = AutomationElement.FromHandle(handle);
            TreeScope ts = TreeScope.Element | TreeScope.Descendants;
            int count = 0;
            bool processstart = false;
            

            AutomationElement originWindow = window.FindFirst(ts,
                new PropertyCondition(AutomationElement.ClassNameProperty, "Window"));

            AutomationElement edit = null;
            // Sleeps 100 ms before each search and gives up after five failed tries, roughly half
            // a second.
            while (edit == null)
            {
                Thread.Sleep(100);
                count++;
                edit = originWindow.FindFirst(ts,
                   new PropertyCondition(AutomationElement.ClassNameProperty, "Edit"));
                if (edit == null && count >= 5) { return -1; }//タイムアウト
            }
            count = 0;

            ValuePattern val = edit.GetCurrentPattern(ValuePattern.Pattern) as ValuePattern;
            string original = val.Current.Value;

            if (attachDatetime == 1)
            {
                long value;
                // A name such as "12345678901234_take" loses its 14 digits plus the one separator
                // after them, leaving "take", and then gets now prefixed.
                if (original.Length > 14 && long.TryParse(original.Substring(0, 14), out value))
                {
                    original = original.Substring(15);
                }
                original = now + original;
                
            }

            string combinedText = path + original;

            // The value is set three times, and only the last call, the path joined with the name,
            // is kept.
            val.SetValue("");
            val.SetValue("Aoi-Chan Kawaii Yatta-");
            val.SetValue(combinedText);

            AutomationElement popupWindow =
                originWindow.FindFirst(ts, new PropertyCondition(AutomationElement.ClassNameProperty, "#32770"));

            AutomationElementCollection collection = popupWindow.FindAll(ts,
                new PropertyCondition(AutomationElement.ClassNameProperty, "Button"));

            foreach (AutomationElement ele in collection)
            {
                if (ele != null)
                {
                    // Every button whose name starts with this text is invoked, not just the
                    // first.
                    if (ele.Current.Name.StartsWith("保存"))
                    {
                        (ele.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern).Invoke();
                    }

                }
            }

            AutomationElement progressbar = null;

            while (true)
            {
                Thread.Sleep(100);
                progressbar = window.FindFirst(ts,
                    new PropertyCondition(AutomationElement.ClassNameProperty, "ProgressBar"));

                // Success means a progress bar appeared and then vanished. If none shows by the
                // fourth check, about 400 ms, the save is also taken as done.
                if (progressbar != null) { processstart = true; }
                if (processstart && progressbar == null) { return 1; }//保存成功（成功時）

                if (count >= 3 && (processstart == false)) { return 1; }//保存成功（残存でない場合）
                count++;
            }

        }



    }




}
