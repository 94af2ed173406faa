/*
 * Reads version and descriptive attributes from the assembly that contains this class, not from
 * the caller's assembly, and returns each as a string.
 */
using System;
using System.Reflection;

namespace cscom
{
    /// <summary>
    /// アセンブリからいろんな生情報を取り出すクラス
    /// Javaのnew Versionのアレ
    /// </summary>
    public static class Version
    {
        /// <summary>
        /// ビルドとかのプロジェクトプロパティからIDEにいうと"アセンブリ情報"
        /// </summary>
        private static Assembly asm = Assembly.GetExecutingAssembly();

        #region 現在実行しているアセンブリを起源として好きな属性をつかんで返す
        #region ファイルバージョンを返す GetFileVersion()  
        /// <summary>
        /// アセンブリからVersionのオブジェクトを取り出し
        /// ToString()として結果を返す
        /// </summary>
        /// <returns>天国からの贈り物</returns>
        public static string GetFileVersion()
        {
            // This is the assembly version from the assembly name, which can differ from the
            // AssemblyFileVersionAttribute value.
            return asm.GetName().Version.ToString();
        }
        #endregion
        #region The AssemblyDescriptionAttribute that is applied to the assembly.
        public static string GetDiscription()
        {
            // With no such attribute the array is empty, and indexing it throws
            // IndexOutOfRangeException.
            object[] attributes = asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)attributes[0];
            return descriptionAttribute.Description;
        }
        #endregion
        #region The AssemblyCopyrightAttribute that is applied to the assembly.
        public static string GetCopyright()
        {
            object[] attributes = asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)attributes[0];
            return copyrightAttribute.Copyright;
        }
        #endregion
        #endregion
    }
}
