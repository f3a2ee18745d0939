/*
 * Pauses the calling thread on request; the constructor registers Wait in a shared catalog by
 * reflection, and errors from Wait go to that catalog's log, which WriteLog or the finalizer
 * writes out.
 */
using System;
using System.Threading;
using System.Reflection;

namespace OtherOperation
{
	public class MultiArgsPlugin
	{
		MultiArgsLib.Method mt = new MultiArgsLib.Method("OtherOperation");
		
		public MultiArgsPlugin()
		{
			Type t = typeof(MultiArgsPlugin);
			// Only members declared in this class are scanned, and each one named Wait is
			// registered with a display name and description.
			MemberInfo[] Ms = t.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static);
			
			foreach(MemberInfo m in Ms)
			{
				switch (m.Name)
				{
							case "Wait":
						mt.AddMethod("指定時間動作を停止", m.Name,
						             "指定した時間動作を停止します\n第一引数:停止させる時間（ミリ秒）");
						break;
				}
			}
		}
		
		public string Info()
		{
			return "細かいその他の動作を行います。";
		}
		
		public MultiArgsLib.Method Members()
		{
			return mt;
		}
		
		public string Creator()
		{
			return "田中　一郎\nブログはこちら→http://blog.example/";
		}
		
		public void WriteLog()
		{
			mt.WriteLog();
		}
		
		public void Wait(string Args)
		{
			try {
				// Arguments are pipe-separated and only the first is read as milliseconds, so
				// "500|x" sleeps 500 ms; empty or non-numeric input throws, and the message is
				// logged.
				string[] param = Args.Split(new string[]{"|"}, StringSplitOptions.RemoveEmptyEntries);
				
				Thread.Sleep(int.Parse(param[0]));
			} catch (Exception ex) {
				mt.Log.Add("エラーが発生しました。\n" + ex.Message);
			}
		}
		
		~MultiArgsPlugin()
		{
			mt.WriteLog();
		}
	}
}
