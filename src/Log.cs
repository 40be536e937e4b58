namespace Paper
{
	using System;
	using System.IO;

	/// <summary>
	/// Summary description for Log.
	/// </summary>
	internal static class Log
	{
        /// <summary>
        /// имя файла для добавления строчки
        /// </summary>
		public static string FileName = "log.txt";


        /// <summary>
        /// добавляет строку к логу
        /// </summary>
		public static void Add(string StringToAdd)
		{
			Add(FileName, StringToAdd);
		}

        /// <summary>
        /// добавляет строку к логу
        /// </summary>
		public static void Add(string FileName, string StringToAdd)
		{
			StreamWriter sw;
			if (File.Exists(FileName))
			{
				sw = File.AppendText(FileName);
			}
			else
			{
				sw = File.CreateText(FileName);
			}
			DateTime dt = DateTime.Now;
            sw.WriteLine(dt.ToLongTimeString() + " | " + StringToAdd);
            sw.Close();
		}
	}
}
