/*
 * Saves AIVoiceEditor's generated voice audio by driving its window through UI Automation. Execute
 * gets the editor's main window handle, can first invoke phrase-register and text-position menu
 * items, then invokes the save-audio item through pushMenu. It then polls every 50 ms for a window
 * whose name contains "音声保存" and finishes once that window has appeared and then gone. It returns
 * 0 when it finishes, -1 when the window or save menu item is missing, -2 for a "確認" title bar,
 * and -3 when a SaveWaveSettingsView element is found.
 */
using System;
using System.Threading;
using System.Windows.Automation;
using System.Windows;
using System.Threading.Tasks;
using System.Diagnostics;

namespace SaveAIVoiceUIA
{
	public class Save
	{//段落を読み上げて生成した結果の音声を保存する
		IntPtr GetAIVoicehWnd( )
		{//AIVoiceEditorのウィンドウハンドルを返す
			// At most two scans, with one 100 ms pause between them.
			int retryCount = 2;
			int retryInterval = 100;
			IntPtr hWnd = IntPtr.Zero;
			for ( int i = 0; i < retryCount; i++ )
			{
				//メインウインドウタイトル付きのプロセスを列挙する
				foreach ( Process p in Process.GetProcesses( ) )
				{
					if ( p.MainWindowHandle != IntPtr.Zero )
					{
						// If several matching processes have windows, the last one enumerated
						// wins, because hWnd is overwritten.
						if ( p.ProcessName.Equals( "AIVoiceEditor" ) )
						{
							hWnd =  p.MainWindowHandle;
						}
					}
				}
				if ( hWnd != IntPtr.Zero )
				{
					break;
				}
				if ( i < retryCount - 1 )
				{
					Thread.Sleep( retryInterval );
				}
			}
			return hWnd;
		}
		//メニューを押す
		private bool pushMenu( AutomationElement menuClass , string primaryItem , string secondaryItem )
		{
			AutomationElementCollection items = menuClass.FindAll( TreeScope.Element | TreeScope.Descendants , new PropertyCondition( AutomationElement.ClassNameProperty , "MenuItem" ) );
			foreach ( AutomationElement item in items )
			{//1次メニューを捜査
				if ( item != null )
				{
					AutomationElement.AutomationElementInformation info = item.Current;
					// If this primary item has no matching secondary item, the search goes on to
					// later primary items.
					if ( info.Name.Contains( primaryItem ) )
					{//1次メニューのフレーズが観つかた
						if ( item.GetCurrentPattern( ExpandCollapsePattern.Pattern ) is ExpandCollapsePattern epat )
						{
							epat.Expand( );//1次メニューを開く
						}
						AutomationElementCollection items2 = item.FindAll( TreeScope.Element | TreeScope.Descendants , new PropertyCondition( AutomationElement.ClassNameProperty , "MenuItem" ) );
						foreach ( AutomationElement item2 in items2 )
						{
							if ( item2 != null )
							{
								info = item2.Current;
								if ( info.Name.Contains( secondaryItem ) )
								{//2次メニューの登録が観つかった
									if ( item2.GetCurrentPattern( InvokePattern.Pattern ) is InvokePattern iPat )
									{
										try
										{
											iPat.Invoke( );//2次メニューの登録 押下
										}
										catch ( ElementNotEnabledException )
										{//押下できないとき
										 //何もしない
										}
									}
									// Returns true once a matching pair is found, even when the
									// item has no InvokePattern or is disabled; false only when no
									// pair matches.
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}
		public async Task<dynamic> Execute( dynamic input )
		{//input変数が通常のパラメータです。
			int frase = (int)input.frase;//登録_true
			int txtposition = (int)input.txtposition;//後先
			int count = 0;
			bool saveWindowSeen = false;
			IntPtr hWnd = GetAIVoicehWnd( );
			if ( hWnd == IntPtr.Zero )
			{
				return -1;
			}
			
			AutomationElement aiVW = AutomationElement.FromHandle( hWnd );
			AutomationElementCollection buttons = aiVW.FindFirst( TreeScope.Element | TreeScope.Descendants , new PropertyCondition( AutomationElement.AutomationIdProperty , "c" ) ).FindAll( TreeScope.Descendants , new PropertyCondition( AutomationElement.LocalizedControlTypeProperty , "ボタン" ) );
			AutomationElement menuClass = aiVW.FindFirst( TreeScope.Element | TreeScope.Descendants , new PropertyCondition( AutomationElement.ClassNameProperty , "Menu" ) );
			// The results of these optional menu calls are ignored, so a missing item here does
			// not stop the save.
			if ( frase == 1 )
			{//フレーズメニュー表示
				pushMenu( menuClass , "フレーズ" , "登録" );
			}
			if ( txtposition == 1 )
			{//テキスト位置メニュー表示
				pushMenu( menuClass , "テキスト" , "テキストの先頭" );
			}
			if ( txtposition == 2 )
			{//テキスト位置メニュー表示
				pushMenu( menuClass , "テキスト" , "テキストの末尾" );
			}
			// Only a missing save-audio item aborts, returning -1.
			if ( !pushMenu( menuClass , "ファイル" , "音声ファイルを保存" ) )
			{
				return -1;
			}
			//保存実行
			for ( ; ; )
			{
				// The window list is taken again each pass, so a closed save dialog drops out of it.
				AutomationElementCollection children = aiVW.FindFirst( TreeScope.Element | TreeScope.Descendants , new PropertyCondition( AutomationElement.ClassNameProperty , "Window" ) ).FindAll( TreeScope.Element | TreeScope.Descendants , new PropertyCondition( AutomationElement.ClassNameProperty , "Window" ) );
				// Reset on each pass, while saveWindowSeen keeps its value across passes, so the
				// two together detect the dialog's appear-then-close sequence.
				bool saveWindowExistFlag = false;
				foreach ( AutomationElement item2 in children )
				{
					if ( item2 != null )
					{
						if ( item2.Current.Name.Contains( "音声保存" ) )
						{
							saveWindowSeen = true;
							saveWindowExistFlag = true;
						}
					}
				}
				if ( saveWindowSeen && !saveWindowExistFlag )
				{//音声保存ダイアログが閉じた
					break;
				}
				// At 50 ms per pass, count 40 is about 2 seconds plus search time. If the dialog
				// never appeared by then, a title bar containing "確認" gives -2; otherwise the loop
				// ends and 0 is returned.
				if ( !saveWindowSeen && count >= 40 )
				{
					AutomationElement alertWin = aiVW.FindFirst( TreeScope.Element | TreeScope.Descendants , new PropertyCondition( AutomationElement.AutomationIdProperty , "TitleBar" ) );
					
					if ( alertWin == null )
					{//エラーの時
						break;
					}
					else
					{
						if ( alertWin.Current.Name.Contains( "確認" ) )
						{
							return -2;
						}
					}
					break;
				}
				// Runs at count 0 and then every 40 passes. The later checks happen only once the
				// dialog has been seen, because otherwise the check above ends the loop at count
				// 40.
				if ( count % 40 == 0 )
				{//2秒経過時点で確実に出力がまだの時ダイアログを探す
					AutomationElement alertWin = aiVW.FindFirst( TreeScope.Element | TreeScope.Descendants , new PropertyCondition( AutomationElement.AutomationIdProperty , "a" ) );
					if ( alertWin != null )
					{
						if ( alertWin.Current.ClassName.Contains( "SaveWaveSettingsView" ) )
						{
							return -3;
						}
					}
				}
				count++;
				// Execute has no await, so the whole polling loop runs on the calling thread
				// before its task completes.
				Thread.Sleep( 50 );
			}
			return 0;
		}
	}
}
