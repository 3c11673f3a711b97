/*
 * Reads a text resource embedded in the executing assembly and returns its full content as a
 * string.
 */
using System;
using System.Reflection;
using System.IO;

namespace telnovel.ui.controls {
    /// <summary>
    /// 用于加载内嵌资源的工具类
    /// </summary>
    public static class ManifestResourceLoader {
        /// <summary>
        /// 加载指定的文本文件
        /// </summary>
        /// <param name="textFileName">文本文件名</param>
        /// <returns>文本文件内容</returns>
        public static string LoadTextFile(string textFileName) {
            Assembly Asm = Assembly.GetExecutingAssembly();
            // Backslashes become dots, so "res\intro.txt" maps to "res.intro.txt".
            String AssemblyResourcePath = textFileName.Replace("\\", ".");
            // The assembly's simple name is prefixed, e.g. "App.res.intro.txt".
            String Path = String.Format("{0}.{1}", Asm.GetName().Name, AssemblyResourcePath);
            // A missing resource gives a null stream, so the StreamReader constructor throws.
            using (Stream stream = Asm.GetManifestResourceStream(Path)) {
                using (StreamReader reader = new StreamReader(stream)) {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
