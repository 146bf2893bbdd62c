// Stand-in for the PLC device: its own settings (sample/device.json), the project it serves built
// from the four files of the sample, and its memory names mapped onto the flat Modbus spaces.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using RemotePLC.FENVOTIXComm;

namespace PlcDevice
{
	public class DeviceSettings
	{
		public string Name { get; set; } = "PLC";
		public string Mac { get; set; } = "00-00-00-00-00-01";
		public ushort DeviceNo { get; set; }
		public string Firmware { get; set; } = "3.00";
		public byte Mode { get; set; } = 2;
		public ushort CpuStatus { get; set; }
		public bool PasswordLock { get; set; }
		public byte PlcId { get; set; } = 1;
		public string ProjectName { get; set; } = "";
		public DateTime ProjectDate { get; set; } = DateTime.Now;
		public int Steps { get; set; }
		public List<Account> Accounts { get; set; } = new();
		public List<ModuleSetting> Modules { get; set; } = new();
		public List<ModuleSetting> Slots { get; set; } = new();
		public List<ErrorSetting> Errors { get; set; } = new();

		public static DeviceSettings Load(string file)
		{
			return JsonSerializer.Deserialize<DeviceSettings>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip });
		}
	}

	public class Account
	{
		public string Name { get; set; }
		public string Password { get; set; }
		public ushort ClickId { get; set; }
	}

	public class ModuleSetting
	{
		public byte Id { get; set; }
		public string Name { get; set; } = "";
		public byte In { get; set; }
		public byte Out { get; set; }
		public uint Firmware { get; set; }
		// Raw analog values of the channels, as the module converts them.
		public List<ushort> Analog { get; set; } = new();
	}

	public class ErrorSetting
	{
		public ushort Code { get; set; }
		public DateTime Time { get; set; }
	}

	/// <summary>
	/// The project file #4 (LZI: name at 0x10, OLE date at 0x88, BE offset of a zip at 0xA4, the zip
	/// to the end), whose zip holds scp.bin.zi: LE (offset, size) pairs at 0x02 for the four files,
	/// each entry a 0x44-byte header and then the file.
	/// </summary>
	public static class ProjectFile
	{
		public static readonly string[] Files = { "Address Table.csv", "Remote PLC Setting.json", "Remote PLC DataView.json", "QR.csv" };

		public static byte[] Build(string dir, string name, DateTime date)
		{
			var zi = new MemoryStream();
			zi.Write(new byte[0x22]);
			var table = new byte[0x22];
			for (int i = 0; i < Files.Length; i++)
			{
				string path = Path.Combine(dir, Files[i]);
				if (!File.Exists(path))
				{
					continue;
				}
				byte[] content = File.ReadAllBytes(path);
				var head = new byte[0x44];
				Encoding.ASCII.GetBytes(Files[i]).CopyTo(head, 0);
				BinaryPrimitives.WriteInt32LittleEndian(head.AsSpan(0x40), content.Length);
				BinaryPrimitives.WriteInt32LittleEndian(table.AsSpan(2 + i * 8), (int)zi.Position);
				BinaryPrimitives.WriteInt32LittleEndian(table.AsSpan(6 + i * 8), head.Length + content.Length);
				zi.Write(head);
				zi.Write(content);
			}
			byte[] ziBytes = zi.ToArray();
			table.CopyTo(ziBytes, 0);

			var zip = new MemoryStream();
			using (var zos = new ZipOutputStream(zip) { IsStreamOwner = false, UseZip64 = UseZip64.Off })
			{
				zos.PutNextEntry(new ZipEntry("scp.bin.zi") { DateTime = date, Size = ziBytes.Length });
				zos.Write(ziBytes);
				zos.CloseEntry();
			}

			var lzi = new byte[0xA8 + zip.Length];
			Encoding.ASCII.GetBytes("LZI").CopyTo(lzi, 0);
			byte[] n = Encoding.ASCII.GetBytes(name ?? "");
			Array.Copy(n, 0, lzi, 0x10, Math.Min(n.Length, 120));
			BinaryPrimitives.WriteDoubleLittleEndian(lzi.AsSpan(0x88), date.ToOADate());
			BinaryPrimitives.WriteInt32BigEndian(lzi.AsSpan(0xA4), 0xA8);
			zip.ToArray().CopyTo(lzi, 0xA8);
			return lzi;
		}

		public static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return ~crc;
		}
	}

	/// <summary>
	/// The app's memory names on the device's coil and register spaces, by the app's own memory
	/// map: a coil, one register (INT or HEX), two registers low word first (INT2 or FLOAT), or two
	/// characters a register (TEXT: odd numbers in the low byte).
	/// </summary>
	public readonly record struct MemRef(bool Coil, int Address, char Kind, bool HighByte)
	{
		/// <summary>
		/// A memory name (X001, DS1, TXT1...) or a Modbus address (coil:N, reg:N; N decimal or 0x hex).
		/// </summary>
		public static bool TryParse(string name, out MemRef m)
		{
			m = default;
			var raw = Regex.Match(name, "^(coil|reg):(0x[0-9a-f]+|[0-9]+)$", RegexOptions.IgnoreCase);
			if (raw.Success)
			{
				string v = raw.Groups[2].Value;
				int a = v.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? int.Parse(v[2..], NumberStyles.HexNumber) : int.Parse(v);
				bool coil = raw.Groups[1].Value.Equals("coil", StringComparison.OrdinalIgnoreCase);
				m = new MemRef(coil, a & 0xFFFF, coil ? 'B' : 'U', false);
				return a <= 0xFFFF;
			}
			var mem = Regex.Match(name, "^([A-Za-z]+)([0-9]+)$");
			var memory = FENVOTIXHelper.MemoryTable.Get(mem.Groups[1].Value);
			if (!mem.Success || memory.isNull)
			{
				return false;
			}
			int number = int.Parse(mem.Groups[2].Value);
			int index = number - memory.First;
			// B, I, D, F, H, T by the display type; no memory holds HEX2.
			char kind = "BIDFHDT"[(int)memory.dispType];
			m = new MemRef(memory.memCategory == FENVOTIXHelper.MemCategory.BIT, FENVOTIXHelper.GetModbusAddress(memory, number) & 0xFFFF, kind, memory.isText && index % 2 == 1);
			return index >= 0;
		}
	}
}
