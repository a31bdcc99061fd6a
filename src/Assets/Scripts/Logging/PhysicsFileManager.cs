/*
 * Wraps one file path and encoding to read a text file whole or line by line, overwrite it, or
 * append lines through a writer kept open between calls. ReadAll, ReadLines, ReadAllWithEncoding
 * and WriteAll each open and close their own stream inside try/finally. AppendLine instead opens a
 * writer lazily and leaves it open until Close2 flushes and releases it, so Close2 must follow a
 * run of appends.
 */
using System;
using System.IO;
using System.Text;
using Callbacks;

namespace Game
{
	public class TextFile
	{
		public TextFile(string path)
		{
			this.path = path;
			// The default is UTF-16 little-endian (Encoding.Unicode), used by reads, appends and
			// writes unless the two-argument constructor is used.
			this.encoding = Encoding.Unicode;
		}

		public TextFile(string path, Encoding encoding)
		{
			this.path = path;
			this.encoding = encoding;
		}

		public bool Exists()
		{
			return File.Exists(this.path);
		}

		public string ReadAll()
		{
			StreamReader streamReader = null;
			string result;
			try
			{
				streamReader = new StreamReader(this.path, this.encoding);
				result = streamReader.ReadToEnd();
			}
			finally
			{
				if (streamReader != null)
				{
					streamReader.Close();
				}
			}
			return result;
		}

		public void ReadLines(TextLineHandler lineHandler)
		{
			StreamReader streamReader = null;
			try
			{
				streamReader = new StreamReader(this.path, this.encoding);
				// ReadLine returns null only at end of stream, so the null check is a guard; empty
				// lines still reach the handler as empty strings.
				while (!streamReader.EndOfStream)
				{
					string text = streamReader.ReadLine();
					if (text != null)
					{
						lineHandler(text);
					}
				}
			}
			finally
			{
				if (streamReader != null)
				{
					streamReader.Close();
				}
			}
		}

		/// <summary>
		/// Ignores the stored encoding and reads with the one passed in.
		/// </summary>
		public string ReadAllWithEncoding(Encoding readEncoding)
		{
			StreamReader streamReader = null;
			string result;
			try
			{
				streamReader = new StreamReader(this.path, readEncoding);
				result = streamReader.ReadToEnd();
			}
			finally
			{
				if (streamReader != null)
				{
					streamReader.Close();
				}
			}
			return result;
		}

		public void AppendLine(string line)
		{
			if (this.writer == null)
			{
				// The true argument appends to an existing file instead of truncating it; the
				// writer stays cached in the field until Close2.
				this.writer = new StreamWriter(this.path, true, this.encoding);
			}
			this.writer.WriteLine(line);
		}

		public void Close2()
		{
			if (this.writer != null)
			{
				this.writer.Flush();
				this.writer.Close();
				this.writer = null;
			}
		}

		public void WriteAll(string content)
		{
			String text = PathUtils.GetDirectoryName(this.path);
			// A null directory name stops the write with a ValidationException before any file is
			// touched.
			if (text == null)
			{
				throw new ValidationException("directoryName == null");
			}
			StreamWriter streamWriter = null;
			try
			{
				// Creates any missing parent folders so the writer doesn't fail on a new path; the
				// false argument then overwrites the whole file.
				Directory.CreateDirectory(text);
				streamWriter = new StreamWriter(this.path, false, this.encoding);
				streamWriter.Write(content);
			}
			finally
			{
				if (streamWriter != null)
				{
					streamWriter.Close();
				}
			}
		}

		private readonly string path;

		private readonly Encoding encoding;

		private StreamWriter writer;
	}
}
