/*
 * Buffers a whole HTTP response body in memory and, when closed, inserts a metadata string just
 * before the first closing head tag, then writes the result to the wrapped stream and closes it.
 * Write only appends each chunk to cachedOutput and sends nothing onward, so Close must be called
 * for any output to appear. The metadata is encoded with the response's content encoding, captured
 * at construction. Reads, seeks, flushes and length changes go straight to the wrapped stream.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	/// <summary>
	/// Response filter that inserts metadata before the closing head tag.
	/// </summary>
	internal class MetaDataStream : Stream 
	{
		private System.IO.Stream mResponseStream;
		private string mstrMetadata;
		private long _position;

		/// <summary>
		/// Every byte written so far, grown by reallocation on each Write; null until the first
		/// Write.
		/// </summary>
		private byte[] cachedOutput;
		private System.Text.Encoding mEncoding;

		public MetaDataStream(System.IO.Stream responseStream,string metadata)
		{
			mResponseStream = responseStream;
			mstrMetadata = metadata;
			// Reads the current HTTP response, so the stream must be built while a request is
			// being handled.
			mEncoding = System.Web.HttpContext.Current.Response.ContentEncoding;
		}

		public override bool CanRead {get {return mResponseStream.CanRead;} }
		public override bool CanSeek {get {return mResponseStream.CanSeek;} }
		public override bool CanWrite {get {return mResponseStream.CanWrite;} }

		public override long Length 
		{
			get
			{
				return mResponseStream.Length +mstrMetadata.Length;
			}
		}

		public override long Position 
		{
			get {return _position; }
			set {_position = value; }
		}
			
		public override long Seek(long offset, System.IO.SeekOrigin direction)
		{
			return mResponseStream.Seek(offset,direction);
		} 

		public override void SetLength(long length) 
		{
			mResponseStream.SetLength(length);
		} 

		public override void Close()
		{
			// With no writes, an empty array is used, and Close writes zero bytes before closing
			// the inner stream.
			if (cachedOutput == null)
			{
				cachedOutput = new byte[0];
			}

			int intStart =0;

			byte[] buftemp = new byte[cachedOutput.Length];
			int intSize = cachedOutput.Length;

			Buffer.BlockCopy(cachedOutput,0,buftemp,0,intSize);

			byte[] buf = new byte[intSize];

			Buffer.BlockCopy(buftemp,intStart,buf,0,intSize);
	
			// ASCII codes for '<', '>' and '/'; the tag is matched byte by byte.
			byte openingbracket = 60;
			byte closingbracket = 62;
			byte fwdslash = 47;
		
			for(int j=0;j<intSize;j++)
			{
				if((buf[j] == openingbracket) && ((intSize-j)>5))
				{
					// Matches the seven-byte form "</" plus four bytes plus ">"; for example, in
					// "<p></head>" j is 3, buf[4] is '/' and buf[9] is '>'.
					if((buf[j+1] == fwdslash) && ((j+6) < intSize) && (buf[j+6] == closingbracket))
					{
						string lastchk="";

						for (int i=0; i< 4;i++)
						{
							lastchk = lastchk + Convert.ToChar(buf[j+i+2]);
						}
						// The four bytes are compared case-insensitively, so </HEAD> also matches;
						// only the first match is used.
						if(lastchk.ToLower(Thread.CurrentThread.CurrentCulture).Equals("head"))
						{

							// Metadata is written in the response's encoding, so its length is
							// counted in bytes.
							byte[] metadata = mEncoding.GetBytes(mstrMetadata);
							buf = new byte[intSize+metadata.Length];

							int metadatapos;
							metadatapos =j;
							int metadataindex =metadatapos;
			
							//write the first part of the original array
							Buffer.BlockCopy(buftemp,intStart,buf,0,j);

							//then write each character from metadata
							foreach (byte value in metadata)
							{
								buf[metadataindex++] =value;
							}

							//then write the rest of the orignal array
							Buffer.BlockCopy(buftemp,intStart+j,buf,j+metadata.Length,intSize - j);

							//we now have extra length for the metadata
							intSize = intSize + metadata.Length;

							//return from the for loop
							break;
						}
						}
						}
						}

						// If no tag matched, buf is an unchanged copy of the cached bytes.
						mResponseStream.Write(buf,0,intSize);
						mResponseStream.Close();
					
						}	
	
		public override void Flush()
		{
			mResponseStream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return mResponseStream.Read(buffer,offset,count);
		} 

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (cachedOutput == null)
			{
				cachedOutput = new byte[count];
				Buffer.BlockCopy(buffer, offset, cachedOutput, 0, count);
			}
			else 
			{
				Debug.Write("Got another write!");

				int iOldLen = cachedOutput.Length;
				byte[] buffTemp = new byte[this.cachedOutput.Length + count];
				Buffer.BlockCopy(cachedOutput, 0, buffTemp, 0, iOldLen);
				Buffer.BlockCopy(buffer, offset, buffTemp, iOldLen, count);
				cachedOutput = buffTemp;
		
			}
		}
	}
}	
