using System;
using System.Diagnostics;
using System.Reflection;

namespace UTM
{
   public static class Version
   {
      public static FileVersionInfo GetFileVersion()
      {
         return FileVersionInfo.GetVersionInfo(asm.Location);
      }

      public static string GetDiscription()
      {
         object[] atts = asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
         return ((AssemblyDescriptionAttribute)atts[0]).Description;
      }

      public static string GetCopyright()
      {
         object[] atts = asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
         return ((AssemblyCopyrightAttribute)atts[0]).Copyright;
      }

      /// <summary>
      /// GetExecutingAssembly yields the assembly that holds this class, so every value here
      /// describes that assembly, not the program calling it.
      /// </summary>
      private static Assembly asm = Assembly.GetExecutingAssembly();
   }
}
