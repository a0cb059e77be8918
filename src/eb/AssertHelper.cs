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
namespace eb {
    public static class AssertHelper {
        public static void Assert(bool condition) { throw new NotImplementedException(); }
        public static void Assert(bool condition, string message) { throw new NotImplementedException(); }
        public static string ConfigDirectory { get; set; }
        public static string DataPath { get; set; }
        public static ReadConfigDelegate ReadConfigHandler { get; set; }
        public static WriteConfigDelegate WriteConfigHandler { get; set; }
        public static void RegisterProtocol(string scheme, string description) { throw new NotImplementedException(); }
        public static void RestoreForm(Form form) { throw new NotImplementedException(); }
        public static void LogError(Exception e, string context) { throw new NotImplementedException(); }
        public static string zjd(string text) { throw new NotImplementedException(); }
        public static long ToInt64(string text, long defaultValue) { throw new NotImplementedException(); }
        public static int ToInt32(string text, int defaultValue) { throw new NotImplementedException(); }
        public static short ToInt16(string text, short defaultValue) { throw new NotImplementedException(); }
        public static float xid(string text, float defaultValue) { throw new NotImplementedException(); }
        public static void FillFromString(IList items, string text) { throw new NotImplementedException(); }
        public static string JoinToString(IList items) { throw new NotImplementedException(); }
        public static Image LoadBitmap(string path) { throw new NotImplementedException(); }
        public static Image LoadImage(string path) { throw new NotImplementedException(); }
        public static Font CreateFont(string family, float size, FontStyle style) { throw new NotImplementedException(); }
        public static Font vbb(string serializedFont) { throw new NotImplementedException(); }
        public static string orb(Font font) { throw new NotImplementedException(); }
        public static void gvb(Form form) { throw new NotImplementedException(); }
        public static void hvb(Form form) { throw new NotImplementedException(); }
        public static void kyb(float[] history) { throw new NotImplementedException(); }
        public static long ToTicks(long time) { throw new NotImplementedException(); }
    }
}
