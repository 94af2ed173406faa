using System;
using System.Diagnostics;
using System.Reflection;

namespace UTM
{
   public static class Version
   {
      public static FileVersionInfo GetFileVersion()
      {
         return FileVersionInfo.GetVersionInfo(Version.asm.Location);
      }

      public static string GetDiscription()
      {
         object[] atts = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false);
         return ((System.Reflection.AssemblyDescriptionAttribute)atts[0]).Description;
      }

      public static string GetCopyright()
      {
         object[] atts = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
         return ((System.Reflection.AssemblyCopyrightAttribute)atts[0]).Copyright;
      }

      private static System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
   }
}
