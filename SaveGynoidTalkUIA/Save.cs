/*
 * Drives a running speech editor through UI Automation to save its current text to an audio file
 * whose name it builds itself. Execute finds the editor's main window with GetGynoidTalkhWnd and
 * builds the file name from speechInfo. It can register the phrase through the menu and press a
 * position button through pushButton, then presses the 音声保存 button. It then waits for the save
 * dialog's edit box, writes the path, presses the 保存 buttons and polls until the window named 音声保存
 * goes away. The steps must run in this order, because each one searches for elements that the
 * step before makes appear, and the outcome is returned as an integer code.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Automation;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SaveGynoidTalkUIA
{
    public class Save
    {
        /// <summary>
        /// Scans every process for one named GynoidTalkEditor that has a main window, making at
        /// most two passes 100 ms apart, and returns IntPtr.Zero if neither pass finds it.
        /// </summary>
        private IntPtr GetGynoidTalkhWnd()
        {
            IntPtr hWnd = IntPtr.Zero;
            int retryCount = 2;
            int retryInterval = 100;

            for (int i = 0; i < retryCount; i++)
            {
                Process[] processes = Process.GetProcesses();

                foreach (Process proc in processes)
                {
                    if (proc.MainWindowHandle != IntPtr.Zero)
                    {
                        // The scan does not stop at a match, so when several editor processes have
                        // windows, the last one listed wins.
                        if (proc.ProcessName.Equals("GynoidTalkEditor"))
                        {
                            hWnd = proc.MainWindowHandle;
                        }
                    }
                }
                if (hWnd != IntPtr.Zero)
                {
                    break;  // 見つかったらループを抜ける
                }

                // 見つからなかった場合、一定時間待機して再試行
                if (i < retryCount - 1)
                {
                    Thread.Sleep(retryInterval);
                }
            }
            return hWnd;
        }

        /// <summary>
        /// Builds the base file name from the voice name and the input text. The voice name is the
        /// first TextBlock under the element with AutomationId "d", and the text is the value of
        /// the TextBox under the element with AutomationId "c".
        /// </summary>
        private string speechInfo(IntPtr hWnd)
        {
            AutomationElement window = AutomationElement.FromHandle(hWnd);
            TreeScope scope = TreeScope.Element | TreeScope.Descendants;
            TreeScope descendants = TreeScope.Descendants;
            PropertyCondition condNameTextBlock = new PropertyCondition(AutomationElement.ClassNameProperty, "TextBlock");
            PropertyCondition condIDA = new PropertyCondition(AutomationElement.AutomationIdProperty, "d");
            // TreeScope.Element plus Descendants means the start element itself is also tested
            // against the condition.
            AutomationElement elemID = window.FindFirst(scope, condIDA);
            AutomationElement elemNameA = elemID.FindFirst(scope, condNameTextBlock);
            string voice = elemNameA.Current.Name;
            PropertyCondition condIDT = new PropertyCondition(AutomationElement.AutomationIdProperty, "c");
            PropertyCondition condValueBOX = new PropertyCondition(AutomationElement.AutomationIdProperty, "TextBox");
            AutomationElement elemIDc = window.FindFirst(scope, condIDT);
            AutomationElement elemTextBox = elemIDc.FindFirst(descendants, condValueBOX);
            ValuePattern pattern = elemTextBox.GetCurrentPattern(ValuePattern.Pattern) as ValuePattern;
            // Strips the newlines and the characters Windows forbids in file names, plus the
            // period. For example "Hello, world.\r\nOK?" becomes "Hello, worldOK"; the comma is
            // kept.
            string phrase = pattern.Current.Value.Replace(Environment.NewLine, "").Replace("\\", "");
            phrase = phrase.Replace("/", "").Replace(":", "").Replace("*", "");
            phrase = phrase.Replace("?", "").Replace("\"", "").Replace(">", "").Replace("<", "");
            phrase = phrase.Replace("|", "").Replace(".", "");
            // Keeps the first 10 characters, so "Hello, worldOK" (14) becomes "Hello, wor", and
            // the result for voice X is "X_Hello, wor".
            if (phrase.Length > 10)
            {
                phrase = phrase.Substring(0, 10);
            }
            return voice + "_" + phrase;
        }

        /// <summary>
        /// Finds a button by the text of the first TextBlock in its subtree, including the button
        /// itself, and invokes only the first button that matches. It returns false when none
        /// matches.
        /// </summary>
        private bool pushButton(AutomationElementCollection buttons,string buttonName)
        {
            foreach (AutomationElement button in buttons)
            {
                AutomationElement childElement = button.FindFirst(TreeScope.Element | TreeScope.Descendants, new PropertyCondition(AutomationElement.ClassNameProperty, "TextBlock"));
                if (childElement != null)
                {
                    if (childElement.Current.Name.Equals(buttonName))
                    {
                        InvokePattern pattern = button.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;
                        pattern.Invoke();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 on success. It returns -1 when the editor, the 音声保存 button or the save
        /// dialog's edit box is not found, -2 when a title bar named 音声保存 shows up while waiting
        /// for that edit box, and -3 when a title bar named 情報 appears while saving. There is no
        /// await, so the whole body, sleeps included, runs on the calling thread before the task
        /// completes.
        /// </summary>
        public async Task<object> Execute(dynamic input)
        {
            // The dynamic input must carry frase, txtposition and path members; otherwise the
            // runtime binder throws here.
            int phraseIndex = (int)input.frase;
            int positionIndex = (int)input.txtposition;
            string path = (string)input.path;
            int pollCount = 0;
            const int pollLimit = 40;  // タイムアウトの設定．
            bool saveWindowSeen = false;

            IntPtr hWnd = GetGynoidTalkhWnd();
            if (hWnd == IntPtr.Zero)
            {
                return -1;
            }
            // The name is appended to path with no separator, so path needs a trailing backslash,
            // e.g. "C:\out\" + "X_Hello, wor".
            string savePath = path + speechInfo(hWnd);
            AutomationElement window = AutomationElement.FromHandle(hWnd);
            TreeScope scope = TreeScope.Element | TreeScope.Descendants;
            TreeScope descendants = TreeScope.Descendants;
            PropertyCondition condIDc = new PropertyCondition(AutomationElement.AutomationIdProperty, "c");
            // LocalizedControlType is the localized text, so this matches buttons only when the UI
            // reports Japanese control type names.
            PropertyCondition condButton = new PropertyCondition(AutomationElement.LocalizedControlTypeProperty, "ボタン");
            AutomationElement elemIDc = window.FindFirst(scope, condIDc);
            AutomationElementCollection buttons = elemIDc.FindAll(
                descendants, condButton
                );
            // When frase is 1, it opens the menu item whose name contains フレーズ and invokes its
            // first child containing 登録. The break leaves only that inner loop, so other matching
            // menus are still visited.
            if (phraseIndex == 1)
            {
                PropertyCondition condMenu = new PropertyCondition(AutomationElement.ClassNameProperty, "Menu");
                PropertyCondition condMenuItem = new PropertyCondition(AutomationElement.ClassNameProperty, "MenuItem");
                AutomationElementCollection menus = window.FindFirst(scope, condMenu).FindAll(scope, condMenuItem);
                foreach (AutomationElement menu in menus)
                {
                    if (menu != null)
                    {
                        if (menu.Current.Name.Contains("フレーズ"))
                        {
                            ExpandCollapsePattern menuPattern = menu.GetCurrentPattern(ExpandCollapsePattern.Pattern) as ExpandCollapsePattern;
                            menuPattern.Expand();
                            AutomationElementCollection menuItems = menu.FindAll(scope, condMenuItem);
                            foreach (AutomationElement childElement in menuItems)
                            {
                                if (childElement != null)
                                {
                                    if (childElement.Current.Name.Contains("登録"))
                                    {
                                        InvokePattern pattern = childElement.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;
                                        // A disabled 登録 item throws ElementNotEnabledException;
                                        // that is swallowed and the save goes ahead.
                                        try
                                        {
                                            pattern.Invoke();
                                        }
                                        catch (ElementNotEnabledException)  // 実行できないときに発生
                                        {
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // txtposition 1 presses 先頭 and 2 presses 末尾; any other value presses neither. Whether
            // the press succeeds is ignored.
            if (positionIndex == 1)
            {
                pushButton(buttons, "先頭");
            }
            else if (positionIndex == 2)
            {
                pushButton(buttons, "末尾");
            }
            if (pushButton(buttons, "音声保存") == false)
            {
                return -1;
            }
            PropertyCondition condWindow = new PropertyCondition(AutomationElement.ClassNameProperty, "Window");
            PropertyCondition condEdit = new PropertyCondition(AutomationElement.ClassNameProperty, "Edit");
            // This is the first element with class Window in the main window's subtree. If the
            // main window's own class is Window, it is the main window itself.
            AutomationElement elemSave = window.FindFirst(scope, condWindow);
            AutomationElement elemTextEditSave = null;
            // Polls every 100 ms for the dialog's edit box while checking the first TitleBar
            // element for 音声保存.
            while (elemTextEditSave == null)
            {
                Thread.Sleep(100);
                pollCount++;
                elemTextEditSave = elemSave.FindFirst(scope, condEdit);
                AutomationElement elemInfo = window.FindFirst(scope, new PropertyCondition(AutomationElement.AutomationIdProperty, "TitleBar"));
                if(elemInfo != null)
                {
                    if(elemInfo.Current.Name.Contains("音声保存"))
                    {
                        return -2;
                    }
                }
                // Gives up after 5 polls, about 0.5 s.
                if (elemTextEditSave == null && pollCount >= 5)
                {
                    return -1;
                }
            }
            pollCount = 0;
            ValuePattern patternText = elemTextEditSave.GetCurrentPattern(ValuePattern.Pattern) as ValuePattern;
            // The Delete key is sent only when the current text does not end in ".wav".
            if(!patternText.Current.Value.EndsWith(".wav"))
            {
                try
                {
                    //VALUEパターンで「.wav」が0文字なのにVALUEパターンが反映されないので
                    //DELETEを送信して消す．
                    elemTextEditSave.SetFocus();
                    System.Windows.Forms.SendKeys.SendWait("{DELETE}");
                }
                catch (Exception)
                {
                }
            }
            // Each SetValue replaces the whole content, so the box ends up holding savePath; the
            // two earlier calls put an empty and then a non-empty value in first.
            patternText.SetValue("");
            patternText.SetValue("Aoi-Chan Kawaii Yatta-");
            patternText.SetValue(savePath);
            PropertyCondition condDialogClass = new PropertyCondition(AutomationElement.ClassNameProperty, "#32770");
            PropertyCondition condButtonClass = new PropertyCondition(AutomationElement.ClassNameProperty, "Button");
            // #32770 is the standard Win32 dialog class. Every button in it whose name starts with
            // 保存 is invoked, not just the first.
            buttons = elemSave.FindFirst(scope, condDialogClass).FindAll(scope, condButtonClass);
            foreach(AutomationElement button in buttons)
            {
                if(button != null)
                {
                    if (button.Current.Name.StartsWith("保存") )
                    {
                        InvokePattern patternButton = button.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;
                        patternButton.Invoke();
                    }
                }
            }
            // Ends once a window named 音声保存 has been seen and then vanished. If none is seen
            // within 40 passes of 50 ms (about 2 s), it also ends. Once one has been seen, only
            // its closing or a 情報 title ends the loop.
            while (true)
            {
                // Taken again each pass, so a closed 音声保存 window drops out of the list.
                AutomationElementCollection savingWindows = elemSave.FindAll(scope, condWindow);
                bool saveWindowExistFlag = false;
                foreach (AutomationElement savingWindow in savingWindows)
                {
                    if (savingWindow != null)
                    {
                        if (savingWindow.Current.Name.Contains("音声保存"))
                        {
                            saveWindowSeen = true;
                            saveWindowExistFlag = true;
                        }
                    }
                }
                // Example: if no 音声保存 window ever appears, saveWindowSeen stays false and the loop
                // breaks when pollCount reaches 40; if one appears at pass 3, pollCount no longer
                // matters.
                if ((saveWindowSeen && !saveWindowExistFlag) || (pollCount >= pollLimit && !saveWindowSeen))
                {
                    break;
                }
                // The title bar is checked only when the counter is a multiple of pollLimit. This
                // includes the first pass, where the counter is 0, so a 情報 message is noticed at
                // once and then about every 2 s.
                if (pollCount%pollLimit == 0)
                {
                    AutomationElement elemInfo = window.FindFirst(scope, new PropertyCondition(AutomationElement.AutomationIdProperty, "TitleBar"));
                    if (elemInfo != null)
                    {
                        if (elemInfo.Current.Name.Contains("情報"))
                        {
                            return -3;
                        }
                    }
                }
                pollCount++;
                Thread.Sleep(50);
            }
            // Reached after either exit of the polling loop, including the case where no 音声保存
            // window ever appeared.
            return 0;   // 終了
        }
    }
}
