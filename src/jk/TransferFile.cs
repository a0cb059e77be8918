namespace jk
{
	/// <summary>
	/// One queued, running or finished transfer as the engine hands it to the UI. Queue entries are
	/// the engine's own records; running transfers are copies taken by ConnectionOptions.gzc().
	/// </summary>
	public class TransferFile
	{
		internal string user;
		internal string localPath;
		internal string remotePath;
		internal long size;
		internal long position;
		internal long rate;
		internal string rootHash;
		internal bool upload;
		internal bool queued;
		internal bool idle;
		/// <summary>Display name of a special entry (a file list), null for a file.</summary>
		internal string specialName;

		internal TransferFile(string user, string remotePath, long size, string localPath, string rootHash)
		{
			this.user = user;
			this.remotePath = remotePath ?? "";
			this.size = size;
			this.localPath = localPath ?? "";
			this.rootHash = rootHash ?? "";
		}

		internal TransferFile Copy()
		{
			return (TransferFile) this.MemberwiseClone();
		}

		/// <summary>
		/// The remote user.
		/// </summary>
		public string ixc()
		{
			return this.user;
		}

		public string GetLocalPath()
		{
			return this.localPath;
		}

		/// <summary>
		/// The remote path (the path in the user's share, with backslashes).
		/// </summary>
		public string mxc()
		{
			return this.remotePath;
		}

		public long GetSize()
		{
			return this.size;
		}

		/// <summary>
		/// Bytes of the file present so far (transferred, or already there when it resumes).
		/// </summary>
		public long nxc()
		{
			return this.position;
		}

		/// <summary>
		/// Current rate in bytes per second.
		/// </summary>
		public long nyc()
		{
			return this.rate;
		}

		/// <summary>
		/// The TTH root hash (base32), "" when none is known.
		/// </summary>
		public string lxc()
		{
			return this.rootHash;
		}

		/// <summary>
		/// True for an upload.
		/// </summary>
		public bool kzc()
		{
			return this.upload;
		}

		/// <summary>
		/// True for a download.
		/// </summary>
		public bool sxc()
		{
			return !this.upload;
		}

		/// <summary>
		/// True while the file waits in the queue (not a running or finished transfer).
		/// </summary>
		public bool cad()
		{
			return this.queued;
		}

		/// <summary>
		/// True for a connection that moves no file at the moment (waiting for a slot or for the
		/// next request).
		/// </summary>
		public bool uyc()
		{
			return this.idle;
		}

		/// <summary>
		/// True for a special entry (a file list) whose size, rate and progress show as "--".
		/// </summary>
		public bool syc()
		{
			return this.specialName != null;
		}

		/// <summary>
		/// The display name of a special entry (see syc()).
		/// </summary>
		public string tyc()
		{
			return this.specialName;
		}
	}
}
