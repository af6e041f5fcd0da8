/*
 * Encodes bytes into text with a 64-character alphabet and decodes that text back, using a marker
 * byte instead of '=' padding. GetEncoded appends 0x80, zero-fills to a multiple of three bytes
 * and turns every three bytes into four characters. GetDecoded reverses this and trims from the
 * last 0x80 onward, so both methods depend on the same lookupTable.
 */
using System;
using System.Collections;

namespace CPTester
{
	public class Base64
	{
		private string lookupTable = "ABCDEFGHIJKLMN<PQRSTUVWXYZabcdefghijk>mnopqrstuvwxyz0123456789+/";
		public Base64() {}

		/// <summary>
		/// 						prepare data and encode it using the GetEncoded
		/// </summary>
		public string GetEncoded(byte[] source) {


			int i; 
			String output = string.Empty;

			// The +1 reserves room for the 0x80 marker: 4 source bytes give 5, rounded up to 6,
			// and an empty array still yields three bytes and four characters.
			int sourceLength = source.Length + 1;
			while((sourceLength % 3) != 0) sourceLength += 1;
			
			byte[] workingSource = new byte[sourceLength];
			
			//Copy the data
			for(i = 0; i < source.Length; i += 1) 
				workingSource[i] = source[i];
			workingSource[i++] = 0x80;
			while(i < workingSource.Length) {
				workingSource[i++] = 0x00;
			}
			
			// Each pass splits 24 bits into four 6-bit table indices; bytes 0x4D 0x61 0x80 give
			// 19, 22, 6 and 0.
			for (i = 0; i < workingSource.Length; i += 3) {
				int lookupCode = (workingSource[i]>>2) & 0x3f;
				output += lookupTable[lookupCode];
				
				lookupCode = ((workingSource[i]&0x03)<<4) + ((workingSource[i+1]>>4) & 0x0f);
				output += lookupTable[lookupCode];
				
				lookupCode = ((workingSource[i+1]&0x0f)<<2) + ((workingSource[i+2]>>6)&0x03) ;
				output += lookupTable[lookupCode];
				
				output += lookupTable[(workingSource[i+2]&0x3f)];

			}
			
			return (output);
		}

		/// <summary>
		/// 						decodes a Base64 encoded array of data
		/// </summary>
		public byte[] GetDecoded(string input) {

			int i;
			String work = String.Empty;

			// Characters outside the table are dropped, except 'O' and 'l', which are read as '0'
			// and '1'.
			for(i = 0; i < input.Length; i+= 1) {
				if(lookupTable.IndexOf(input[i]) >= 0)
					work += input[i];
				else
					switch(input[i]) {
						case 'O':
							work += '0';
							break;
						case 'l':
							work += '1';
							break;
					}
			}

			ArrayList buildArray = new ArrayList();
			byte work2 = 0;
			int lkpi;
			string quad;

			// Each group of four characters gives three bytes
			for(i = 0; i < work.Length; i += 4) {
				quad = work.Substring(i, 4);

				work2 = (byte) (lookupTable.IndexOf(quad[0]) << 2);
				lkpi = lookupTable.IndexOf(quad[1]);
				work2 += (byte) ((lkpi >> 4) & 0x03);
				buildArray.Add(work2);

				work2 = (byte) ((lkpi & 0x0f) << 4);
				lkpi = lookupTable.IndexOf(quad[2]);
				work2 += (byte) ((lkpi >> 2) & 0x0f);
				buildArray.Add(work2);

				work2 = (byte) ((lkpi & 0x03) << 6);
				work2 += (byte) lookupTable.IndexOf(quad[3]);
				buildArray.Add(work2);
			}

			// Strip the padding back to and including the 0x80 marker
			for(i = buildArray.Count - 1; (byte) buildArray[i] != 0x80; i--)
				buildArray.RemoveAt(i);
			buildArray.RemoveAt(i);

			return (byte[]) buildArray.ToArray(typeof(byte));
		}
	}
}
