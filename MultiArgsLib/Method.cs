using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace MultiArgsLib
{
	/// <summary>
	/// 機能選択クラス
	/// </summary>
	public class Method
	{

		#region 終了イベント
		/// <summary>
		/// このライブラリを終了する
		/// </summary>
		public EventHandler CloseMultiArgs;
		/// <summary>
		/// Raised from the finalizer, so it runs on the finalizer thread at an undetermined time.
		/// </summary>
		protected virtual void OnCloseMultiArgs(EventArgs e)
		{
			//イベントハンドラがnullではないとき(イベント発生先はあるか)
			if (CloseMultiArgs != null)
			{
				//イベント発生 : 自身をsender引数にいれ、EventArgsをe引数にいれる
				CloseMultiArgs(this, e);
			}
		}
		#endregion

		#region 内部変数
		/// <summary>
		/// 機能一覧
		/// </summary>
		private List<string> Title = new List<string>();
		/// <summary>
		/// 機能名(内部変数)
		/// </summary>
		private List<string> MethodNames = new List<string>();
		/// <summary>
		/// 機能説明
		/// </summary>
		private List<string> Descriptions = new List<string>();

		/// <summary>
		/// ログ格納場所
		/// </summary>
		public List<string> Log = new List<string>();

		/// <summary>
		/// アセンブリ名
		/// </summary>
		private string AsmName = null;

		/// <summary>
		/// ログパス
		/// </summary>
		private string LogPath =null;

		/// <summary>
		/// アセンブリ名周りを含んだパス
		/// </summary>
		private string LogPathWithAsm = null;
		#endregion

		#region Methodメソッド
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="AssemblyName">アセンブリ名</param>
		public Method(string AssemblyName)
		{
			AsmName = AssemblyName;
			//Dllの場所

			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Looks for Plugins next to this assembly first, then one level up. A library in
			// X\Plugins finds X\Plugins from X and logs to X\Log.
			if (!Directory.Exists(path + "\\Plugins"))
			{
				//1ディレクトリ上り、Pluginフォルダがあるかを探索
				path = Directory.GetParent(path).ToString();
				// If neither level has Plugins, only a message is shown. LogPath is still set
				// below, and WriteLog's CreateDirectory creates any missing parents.
				if (!Directory.Exists(path + "\\Plugins"))
				{
					//上っても見つからない！
					MessageBox.Show("ログファイルのディレクトリが認識できませんでした。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					//ログフォルダがあるか
					if (!Directory.Exists(path + "\\Log"))
					{
						Directory.CreateDirectory(path + "\\Log");
					}
				}
			}
			else
			{
				//ログフォルダがあるか
				if (!Directory.Exists(path + "\\Log"))
				{
					//なければ作る
					Directory.CreateDirectory(path + "\\Log");
					LogPath = path + "\\Log";
				}
			}
			// Assigned on every path, whatever branch ran above.
			LogPath = path + "\\Log";
		}
		
		
		/// <summary>
		/// メソッドを追加する
		/// </summary>
		/// <param name="TitleName">機能名</param>
		/// <param name="MethodName">メソッド名</param>
		/// <param name="Description">説明文</param>
		public void AddMethod(string TitleName, string MethodName, string Description)
		{
			// The three lists are appended together, so one index describes one method.
			Title.Add(TitleName);
			MethodNames.Add(MethodName);
			Descriptions.Add(Description);
		}

		/// <summary>
		/// メソッド一覧を取得する
		/// </summary>
		public string[] GetMethods
		{
			get
			{
				return MethodNames.ToArray();
			}
		}

		/// <summary>
		/// 機能の一覧を取得する
		/// </summary>
		public string[] GetTitles
		{
			get
			{
				return Title.ToArray();
			}
		}
		
		/// <summary>
		/// 機能の説明を取得する
		/// </summary>
		public string[] GetDescriptions
		{
			get
			{
				return Descriptions.ToArray();
			}
		}

		/// <summary>
		/// 指定したメソッドを外す
		/// </summary>
		/// <param name="TitleName">機能名</param>
		/// <param name="MethodName">メソッド名</param>
		/// <param name="Description">説明文</param>
		private void Remove(string TitleName, string MethodName, string Description)
		{
			int temp = 0;
			while (MethodNames.Count > temp)
			{
				if(MethodNames[temp] == MethodName)
				{
					if(Title[temp] == TitleName)
					{
						if(Descriptions[temp] == Description)
						{
							// Remove
							Title.Remove(TitleName);
							MethodNames.Remove(MethodName);
							Descriptions.Remove(Description);
						}
					}
				}
				temp++;
			}
		}

		/// <summary>
		/// ログにかくかく
		/// </summary>
		/// <returns>作成されたファイル</returns>
		public string WriteLog()
		{
			//記録する情報があれば
			if(Log.Count > 0)
			{
				//ログフォルダを作る(=く)
				if(LogPathWithAsm == null)
				{
					// Checked only before the first write. LogPathWithAsm is reused afterwards.
					if(!Directory.Exists(LogPath + "\\" + AsmName))
					{
						Directory.CreateDirectory(LogPath + "\\" + AsmName);
					}
				}
				LogPathWithAsm = LogPath + "\\" + AsmName;

				// The file name has one-second resolution, as in Name-yyyyMMddHHmmss.log. A second
				// write in the same second overwrites the first.
				DateTime dt = DateTime.Now;//	日時
				//保存するパス
				string path = LogPathWithAsm + "\\"
					+ AsmName + "-" + dt.ToString("yyyyMMddHHmmss") + ".log";
				//Writer を用意する
				StreamWriter sw = new StreamWriter(path);
				int temp = 0;
				while (Log.Count > temp)
				{
					sw.WriteLine(Log[temp]);
					temp++;
				}
				//閉じる
				sw.Close();
				//初期化
				Log.Clear();
				//ログファイル場所を返す
				return path;
			}
			else
			{
				// Nothing logged means no file is created.
				return null;
			}
		}

		/// <summary>
		/// 初期化する
		/// </summary>
		private void Clear()
		{
			Title.Clear();
			MethodNames.Clear();
			Descriptions.Clear();
		}

		/// <summary>
		/// 作られたログディレクトリ
		/// </summary>
		public string LogDirectory
		{
			get
			{
				return LogPath;
			}
		}

		/// <summary>
		/// 終了時に終了イベントを発生させる
		/// </summary>
		~Method()
		{
			OnCloseMultiArgs(new EventArgs());
		}
		#endregion
	}
}
