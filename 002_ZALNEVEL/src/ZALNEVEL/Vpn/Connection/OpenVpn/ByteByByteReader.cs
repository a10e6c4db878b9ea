#region Using Directives

using System.IO;
using System.Text;

#endregion

namespace ZALNEVEL.Vpn.Connection.OpenVpn
{
	/// <summary>
	/// ByteByByteReader - Reads a stream one character at a time and returns all text read since the last Reset,
	/// so that prompts without a line end (OpenVPN's "Enter Auth Username:") can be seen.
	/// </summary>
	internal class ByteByByteReader
	{
		private readonly StreamReader _reader;
		private readonly StringBuilder _text = new StringBuilder();

		public ByteByByteReader(StreamReader reader)
		{
			_reader = reader;
		}

		/// <returns>The text read since the last Reset, or null at the end of the stream.</returns>
		public string ReadOneByteAndReturnWholeString()
		{
			var character = _reader.Read();
			if (character < 0) return null;

			_text.Append((char)character);
			return _text.ToString();
		}

		public void Reset()
		{
			_text.Clear();
		}
	}
}
