// Temporary skeleton (build scaffolding): replaced by the real code.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml;
using jk;
using eb;
using App.Hubs;
using App.HubConnect;
using App.Hubs.Lists;
using AppContext = App.HubConnect.AppContext;
namespace jk {
    public static class CoreHelpers {
        public static void init() { throw new NotImplementedException(); }
        public static string FormatSize(long bytes) { throw new NotImplementedException(); }
        public static string jyb(int bytesPerSecond) { throw new NotImplementedException(); }
        public static string pyc(int seconds) { throw new NotImplementedException(); }
        public static long mk(string sizeText) { throw new NotImplementedException(); }
        public static string qk(string sizeText) { throw new NotImplementedException(); }
        public static long wid(string text) { throw new NotImplementedException(); }
        public static string TextBefore(string text, string separator) { throw new NotImplementedException(); }
        public static string TextAfter(string text, string separator) { throw new NotImplementedException(); }
        public static string UpToLast(string text, string separator) { throw new NotImplementedException(); }
        public static string AfterLast(string text, string separator) { throw new NotImplementedException(); }
        public static string TagValue(string text, string open, string close) { throw new NotImplementedException(); }
        public static long mvc() { throw new NotImplementedException(); }
        public static long nvc() { throw new NotImplementedException(); }
        public static void ovc() { throw new NotImplementedException(); }
        public static int Random(int min, int max) { throw new NotImplementedException(); }
        public static long GetTimeSeconds() { throw new NotImplementedException(); }
        public static void qkd(string source, string destination) { throw new NotImplementedException(); }
        public static Hashtable ReadConfig(string path) { throw new NotImplementedException(); }
        public static void WriteConfig(string path, Hashtable values) { throw new NotImplementedException(); }
        public static IDictionary eqb(string path) { throw new NotImplementedException(); }
        public static void mqb(string path, Hashtable values) { throw new NotImplementedException(); }
        public static class FileSizeHelper {
            public static void WriteFile(string path, string text) { throw new NotImplementedException(); }
            public static string ReadAllText(string path) { throw new NotImplementedException(); }
            public static bool fileExists(string path) { throw new NotImplementedException(); }
            public static string cbd(string newPath, string oldPath) { throw new NotImplementedException(); }
            public static void dbd(string path) { throw new NotImplementedException(); }
            public static long vjd(string path) { throw new NotImplementedException(); }
            public static long dvb(string path) { throw new NotImplementedException(); }
        }
    }
}
