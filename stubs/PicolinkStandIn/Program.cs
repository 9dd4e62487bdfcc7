// Stand-in for the Picolink GSM dialer, the one host this project lacks: no device is attached here.
// It speaks the protocol of Programmer.cs on its end of a pseudo-terminal pair (see stubs/serial-env.sh).
// It holds the parameter memory, erased at 0xFF, for as long as it runs; it stores the bytes written
// to it and answers identify, read, and the commands after the clock write and at the end of programming.
// After each record it answers, it prints the first 84 bytes of its memory in hex on a line.
// Usage: mono PicolinkStandIn.exe PORT [FIRMWARE [HARDWARE]]   (versions as numbers, 21 shows as 2.1)
using System;
using System.IO;
using System.Text;

namespace PicolinkStandIn
{
	static class Program
	{
		static void Main(string[] args)
		{
			byte firmware = (args.Length > 1) ? Byte.Parse(args[1]) : (byte)12;
			byte hardware = (args.Length > 2) ? Byte.Parse(args[2]) : (byte)21;
			byte[] memory = new byte[0x10000];
			for (int i = 0; i < memory.Length; i++) {
				memory[i] = 0xFF;
			}
			// Mono's FileStream buffers at least 8 bytes and writes back what it read ahead: one stream a way.
			using (FileStream input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (FileStream port = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite)) {
				while (true) {
					string answer = Answer(ReadRecord(input), memory, firmware, hardware);
					if (answer == null) {
						continue;
					}
					byte[] bytes = Encoding.ASCII.GetBytes(answer);
					port.Write(bytes, 0, bytes.Length);
					port.Flush();
					Console.WriteLine(BitConverter.ToString(memory, 0, 84).Replace("-", ""));
				}
			}
		}

		// A record: ':' then [len] [b1] [addrHi] [addrLo] [type] [len data bytes] [checksum] in hex.
		static byte[] ReadRecord(Stream port)
		{
			while (ReadChar(port) != ':') {
			}
			byte len = ReadHexByte(port);
			byte[] record = new byte[len + 6];
			record[0] = len;
			for (int i = 1; i < record.Length; i++) {
				record[i] = ReadHexByte(port);
			}
			return record;
		}

		static byte ReadHexByte(Stream port)
		{
			string hex = new string(new char[] { ReadChar(port), ReadChar(port) });
			return Byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
		}

		static char ReadChar(Stream port)
		{
			int c = port.ReadByte();
			if (c < 0) {
				throw new EndOfStreamException();
			}
			return (char)c;
		}

		static string Answer(byte[] record, byte[] memory, byte firmware, byte hardware)
		{
			int sum = 0;
			foreach (byte b in record) {
				sum += b;
			}
			if (sum % 0x100 != 0) {
				return null;
			}
			int len = record[0];
			int address = record[2] * 0x100 + record[3];
			switch (record[4]) {
				case 0x01:
					Array.Copy(record, 5, memory, address, len);
					return ".\r\n";
				case 0x04:
					int end = record[6] * 0x100 + record[7];
					return BitConverter.ToString(memory, address, end - address + 1).Replace("-", "") + "\r\n";
				case 0x06:
					if (record[5] == 0x01) {
						return String.Format("05{0:X2}{1:X2}\r\n", firmware, hardware);
					}
					if ((record[5] == 0x03) || (record[5] == 0x05)) {
						return ".\r\n";
					}
					return null;
			}
			return null;
		}
	}
}
