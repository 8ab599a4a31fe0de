/*
 * Reports whether a CeVIO Creative Studio window is currently showing a progress bar. It first
 * looks up the process's main window handle, then searches that window's UI Automation tree, and
 * Execute turns the result into one of three boxed int codes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

using System.Windows.Automation;

namespace CheckCevioCSProgressBar
{

	/// <summary>
	/// CeVIO Creative Studioのプログレスバー表示を確認するためのクラス
	/// </summary>
	public class Check
	{
		/// <summary>
		/// CeVIO Creative Studioのメインウィンドウのウィンドウハンドルを取得する
		/// </summary>
		/// <returns>CeVIO Creative Studio メインウィンドウのウィンドウハンドル</returns>

		private IntPtr GetCevioCShWnd()
		{
			IntPtr ptCshWnd = IntPtr.Zero;

			const int maxAttempts = 2;
			const int waitTimeMillis = 5;

			for (int i = 0; i < maxAttempts; i++)
			{
				foreach (Process process in Process.GetProcesses())
				{
					// メインウィンドウを持つCeVIO Creative Studioのプロセスかチェック
					if ((process.MainWindowHandle != IntPtr.Zero) &&
					   (process.ProcessName.Equals("CeVIO Creative Studio")))
					{
						// If several processes match, the one enumerated last wins, because the
						// loop keeps overwriting the handle and does not stop at the first match.
						ptCshWnd = process.MainWindowHandle;
					}
				}

				// ウィンドウを取得できたらループを抜ける
				if (ptCshWnd != IntPtr.Zero)
				{
					break;
				}

				// 一定時間待ってから再試行（最大 maxAttempts - 1 回）
				if (i < maxAttempts - 1)
				{
					// With two attempts there is at most one 5 ms pause, so a missing window costs
					// two full process scans.
					Thread.Sleep(waitTimeMillis);
				}

			}

			return ptCshWnd;
		}


		/// <summary>
		/// シミュレーションの進捗状態取得
		/// </summary>
		/// <param name="savePoint">未使用</param>
		/// <returns>進捗状態（-1：ウィンドウなし、1：プログレスバーなし、2：プログレスバーあり）</returns>
		public async Task<object> Execute( string savePoint)
		{
			//CeVIO Creative Studioハンドルの取得
			IntPtr ptCshWnd = GetCevioCShWnd();

			if (ptCshWnd == IntPtr.Zero)
			{
				return -1;
			}
			AutomationElement ae = AutomationElement.FromHandle(ptCshWnd);
			TreeScope scope = (TreeScope.Element | TreeScope.Descendants);

			// The search covers the window element itself and all of its descendants, matching on
			// class name alone.
			if (ae.FindFirst(scope, new PropertyCondition(AutomationElement.ClassNameProperty, "ProgressBar")) == null)
			{
				return 1;
			}
			else
			{
				return 2;
			}
		}
	}
}
