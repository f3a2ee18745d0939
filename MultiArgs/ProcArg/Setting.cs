/*
 * Saves and loads MultiArgsSetting as XML in Setting.XML, which Args reads before scanning for
 * plugins.
 */
using System.Collections.Generic;
using System.Text;
using MultiArgsLib;
using System.Xml.Serialization;
using System.IO;


namespace ProcArg
{
    public class Settings
    {
        /// <summary>
        /// 設定をXML形式に保存
        /// </summary>
        /// <param name="Settings">保存する設定</param>
        public static void WriteSetting(MultiArgsSetting Settings)
        {
            //実体方にシリアル化させたいクラスを渡す
            string fname = @"Setting.XML";
            XmlSerializer serializer = new XmlSerializer(typeof(MultiArgsSetting));
            // Overwrites any existing file, writing UTF-8 without a byte order mark.
            StreamWriter sw = new StreamWriter(fname, false, new UTF8Encoding(false));
            //シリアル化して書き込む
            serializer.Serialize(sw, Settings);
            sw.Close();
        }

        /// <summary>
        /// 保存した設定を読み込む
        /// </summary>
        public static MultiArgsSetting LoadSetting()
        {
            // A relative path, so it resolves against the current working directory rather than
            // the executable's folder.
            string fname = @"Setting.XML";
            XmlSerializer serializer = new XmlSerializer(typeof(MultiArgsSetting));
            // Throws if the file does not exist; no default setting is produced.
            StreamReader sr = new StreamReader(fname, new UTF8Encoding(false));
            MultiArgsSetting settings = (MultiArgsSetting)serializer.Deserialize(sr);
            sr.Close();
            return settings;
        }
    }
    /// <summary>
    /// XmlSerializer reads and writes these public fields; DisablePlugin holds plugin file names
    /// without .dll.
    /// </summary>
    public class MultiArgsSetting
    {
        public bool ShowErrorMsgBox;
        public List<string> DisablePlugin;
    }
}
