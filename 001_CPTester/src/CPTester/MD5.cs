using System;

namespace CPTester
{
	/// <summary>
	/// Incremental MD5 over the values fed in, in the order fed. Numbers are fed low byte first, as
	/// they lie in memory.
	/// </summary>
	public class MD5
	{
		private System.Security.Cryptography.MD5 context;

		public void Init()
		{
			context = System.Security.Cryptography.MD5.Create();
		}

		public void Update(ushort v)
		{
			Update(BitConverter.GetBytes(v), 2);
		}

		public void Update(uint v)
		{
			Update(BitConverter.GetBytes(v), 4);
		}

		public void Update(byte[] data, int len)
		{
			context.TransformBlock(data, 0, len, null, 0);
		}

		public byte[] Final()
		{
			context.TransformFinalBlock(new byte[0], 0, 0);
			return context.Hash;
		}
	}

	/// <summary>
	/// The same MD5 with the script checksum's C-style calls: the digest is kept by final and copied
	/// out by GetDigest.
	/// </summary>
	public class MD5_ts
	{
		private MD5 context = new MD5();
		private byte[] digest;

		public void init()
		{
			context.Init();
		}

		public void update(byte[] data, uint len)
		{
			context.Update(data, (int)len);
		}

		public void final()
		{
			digest = context.Final();
		}

		public void GetDigest(byte[] digest)
		{
			Array.Copy(this.digest, digest, 16);
		}
	}
}
