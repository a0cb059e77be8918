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
    public class ConnectionOptions {
        public ConnectionOptions(Hashtable transferDirs, object shareDatabase, UserInfo localUser) { }
        public void ApplySettings() { throw new NotImplementedException(); }
        public void SetDirectories(Hashtable dirs) { throw new NotImplementedException(); }
        public void SetBufferSize(int size) { throw new NotImplementedException(); }
        public void SetStatusListener(IStatusListener listener) { throw new NotImplementedException(); }
        public void RefreshShare(object shareDatabase) { throw new NotImplementedException(); }
        public long TotalDownloaded() { throw new NotImplementedException(); }
        public void Tick() { throw new NotImplementedException(); }
        public void shutdown() { throw new NotImplementedException(); }
        public void QueueDownload(string remotePath, string user, long size, string localPath, string detail, string remoteDir) { throw new NotImplementedException(); }
        public void vad(string user, string remotePath, long size, string localPath, string rootHash) { throw new NotImplementedException(); }
        public bool yxc(string user) { throw new NotImplementedException(); }
        public int azc() { throw new NotImplementedException(); }
        public int azc(int kind) { throw new NotImplementedException(); }
        public void yad(string user, string remotePath, bool flag1, bool flag2) { throw new NotImplementedException(); }
        public void zad(string user, string localPath) { throw new NotImplementedException(); }
        public ArrayList gzc() { throw new NotImplementedException(); }
        public void vzc(string user, ArrayList order) { throw new NotImplementedException(); }
        public void xad(string user, bool flag) { throw new NotImplementedException(); }
        public void qzc(string user) { throw new NotImplementedException(); }
        public void ozc(string user, string remotePath) { throw new NotImplementedException(); }
        public void ReleaseFileList(string user) { throw new NotImplementedException(); }
        public void dqb() { throw new NotImplementedException(); }
        public void nqb() { throw new NotImplementedException(); }
        public void GrantSlot(string user) { throw new NotImplementedException(); }
        public float nyb() { throw new NotImplementedException(); }
        public float oyb() { throw new NotImplementedException(); }
    }
}
