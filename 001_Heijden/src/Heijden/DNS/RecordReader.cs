using System;
using System.Text;

namespace Heijden.DNS
{
	/// <summary>
	/// Reads a DNS message in network byte order from a current position.
	/// </summary>
	public class RecordReader
	{
		private byte[] m_Data;
		private int m_Position;

		public RecordReader(byte[] data)
		{
			m_Data = data;
			m_Position = 0;
		}

		public int Position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}

		public byte ReadByte()
		{
			if (m_Position >= m_Data.Length)
				return 0;
			return m_Data[m_Position++];
		}

		public byte[] ReadBytes(int length)
		{
			byte[] list = new byte[length];
			for (int intI = 0; intI < length; intI++)
				list[intI] = ReadByte();
			return list;
		}

		public ushort ReadUInt16()
		{
			return (ushort)(ReadByte() << 8 | ReadByte());
		}

		/// <summary>
		/// Reads the 16-bit value that starts offset bytes from the current position, without
		/// moving it: ReadUInt16(-2) gives the RDLENGTH just read.
		/// </summary>
		public ushort ReadUInt16(int offset)
		{
			m_Position += offset;
			ushort value = ReadUInt16();
			m_Position -= offset + 2;
			return value;
		}

		public uint ReadUInt32()
		{
			return (uint)(ReadUInt16() << 16 | ReadUInt16());
		}

		/// <summary>
		/// Labels up to the zero label, each followed by a dot; a compression pointer (two top
		/// bits set) continues at its offset and ends the name here.
		/// </summary>
		public string ReadDomainName()
		{
			StringBuilder name = new StringBuilder();
			int length;
			while ((length = ReadByte()) != 0)
			{
				if ((length & 0xc0) == 0xc0)
				{
					RecordReader pointer = new RecordReader(m_Data);
					pointer.Position = (length & 0x3f) << 8 | ReadByte();
					name.Append(pointer.ReadDomainName());
					return name.ToString();
				}
				while (length > 0)
				{
					name.Append((char)ReadByte());
					length--;
				}
				name.Append('.');
			}
			if (name.Length == 0)
				return ".";
			return name.ToString();
		}

		/// <summary>
		/// A character string: one length byte, then that many bytes.
		/// </summary>
		public string ReadString()
		{
			int length = ReadByte();
			StringBuilder text = new StringBuilder();
			for (int intI = 0; intI < length; intI++)
				text.Append((char)ReadByte());
			return text.ToString();
		}
	}
}
