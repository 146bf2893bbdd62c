/*
 * Declares the bit layout of module categories, a numeric ID for each module type, and two plain
 * data structs. One struct groups an MQTT topic string with an address and a size. The other pairs
 * a double with a 16-bit physical value for analog modules. None of these types holds logic, so
 * callers must combine and mask the category flags themselves.
 */
using System;

namespace RemotePLC.Utilities
{

	// Module web category (bits)
	public enum ModuleCategory : uint
	{
		/// <summary>
		/// The masks split a category into three disjoint fields: this top bit (0x8000), the main
		/// category in bits 8–14 (0x7F00), and the sub-category in the low byte (0x00FF).
		/// </summary>
		NOT_RLS = 0x8000,
		MAINCTG = 0x7F00,
		SUBCTG = 0x00FF,

		MAINCTG_PS = 0x0100,
		MAINCTG_CPU = 0x0200,
		MAINCTG_IO = 0x0400,
		MAINCTG_SLOT = 0x0800,

		/// <summary>
		/// Sub-category values repeat across main categories, so they mean something only together
		/// with the main bits. For example, MAINCTG_CPU | SUBCTG_CPU_ANLG is 0x0204, and masking it
		/// with SUBCTG gives 4, which equals SUBCTG_PS_UNKNOWN.
		/// </summary>
		SUBCTG_PS_STD = 1,
		SUBCTG_PS_EXT = 2,
		SUBCTG_PS_UNKNOWN = 4,

		SUBCTG_CPU_BASIC = 1,
		SUBCTG_CPU_STANDARD = 2,
		SUBCTG_CPU_ANLG = 4,
		SUBCTG_CPU_MOTN = 8,
		SUBCTG_CPU_BASIC_ETHER = 16,
		SUBCTG_CPU_STRD_ETHER = 32,
		SUBCTG_CPU_ANLG_ETHER = 64,

		SUBCTG_CPU_NOT_IO = 128,

		SUBCTG_IO_IN = 1,
		SUBCTG_IO_OUT = 2,
		SUBCTG_IO_ANLGIN = 4,
		SUBCTG_IO_ANLGOUT = 8,
		SUBCTG_IO_ANLGINOUT = 16,
		SUBCTG_IO_IN_AND_OUT = 32,
		SUBCTG_IO_INTE = 128,

		SUBCTG_SLOT_DIG_IN_OUT = 1,
		SUBCTG_SLOT_DIG_ANLG_INOUT = 2,
		SUBCTG_SLOT_INTE = 4,
	}

	public enum ModuleID : uint
	{
		/// <summary>
		/// Zero is also default(ModuleID), so an unset field reads as INVALID.
		/// </summary>
		INVALID = 0,

		/* CPU module - Classic */
		CPU_C0_10DD1E_D = 208,
		CPU_C0_10DD2E_D = 209,
		CPU_C0_10DRE_D = 210,
		CPU_C0_10ARE_D = 211,
		CPU_C0_11DD1E_D = 212,
		CPU_C0_11DD2E_D = 213,
		CPU_C0_11DRE_D = 214,
		CPU_C0_11ARE_D = 215,

		CPU_C0_12DD1E_D = 216,
		CPU_C0_12DD2E_D = 217,
		CPU_C0_12DRE_D = 218,
		CPU_C0_12ARE_D = 219,

		CPU_C0_12DD1E_1_D = 220,
		CPU_C0_12DD2E_1_D = 221,
		CPU_C0_12DRE_1_D = 222,
		CPU_C0_12ARE_1_D = 223,

		/// <summary>
		/// These IDs (192–195) are declared after larger ones. Each value is explicit, so
		/// declaration order has no effect on lookups.
		/// </summary>
		CPU_C0_12DD1E_2_D = 192,
		CPU_C0_12DD2E_2_D = 193,
		CPU_C0_12DRE_2_D = 194,
		CPU_C0_12ARE_2_D = 195,

		/* CPU module - C2 series */
		CPU_C2_01 = 196,
		CPU_C2_02 = 197,
		CPU_C2_03 = 198,
		CPU_C2_01_2 = 199,
		CPU_C2_02_2 = 200,
		CPU_C2_03_2 = 201,

		/* CPUPAC module */
		CPUIO_C2_14D1 = 8193,
		CPUIO_C2_14D2 = 8194,
		CPUIO_C2_14DR = 8195,
		CPUIO_C2_14AR = 8196,

		CPUIO_C2_08D1_4VC = 8208,
		CPUIO_C2_08D2_4VC = 8209,
		CPUIO_C2_08DR_4VC = 8210,
		CPUIO_C2_08AR_4VC = 8211,
		CPUIO_C2_08D1_6C = 8212,
		CPUIO_C2_08D2_6C = 8213,
		CPUIO_C2_08DR_6C = 8214,
		CPUIO_C2_08AR_6C = 8215,
		CPUIO_C2_08D1_6V = 8216,
		CPUIO_C2_08D2_6V = 8217,
		CPUIO_C2_08DR_6V = 8218,
		CPUIO_C2_08AR_6V = 8219,

		CPUIO_C2_DCM = 8224,
		CPUIO_C2_NRED = 8225,
		CPUIO_C2_OPCUA = 8226,

		/* I/O module */
		// Digital-Input module
		IO_C0_08ND3 = 8,
		IO_C0_08ND3_1 = 9,
		IO_C0_08NA = 10,
		IO_C0_16ND3 = 16,

		// Digital-Output module
		IO_C0_04TRS = 37,
		IO_C0_08TD1 = 40,
		IO_C0_08TD1_1 = 41,
		IO_C0_08TD2 = 42,
		IO_C0_08TA = 44,
		IO_C0_08TR = 45,
		IO_C0_16TD1 = 48,
		IO_C0_16TD2 = 50,

		// Digital Mix module
		IO_C0_08CDR = 66,
		IO_C0_16CDD1 = 72,
		IO_C0_16CDD2 = 73,

		// DB TEB module
		IO_C0_08SDD1 = 83,
		IO_C0_08SDD2 = 84,

		// Advance B/D
		IO_C0_08NE3 = 11,
		IO_C0_16NE3 = 19,
		IO_C0_08SIM = 12,
		IO_C0_04TRS_10 = 38,
		IO_C0_08TR_3 = 46,

		// Analog module - Classic
		// A/D
		IO_C0_04AD = 160,
		IO_C0_04AD_1 = 161,
		IO_C0_04AD_2 = 162,

		// D/A
		IO_C0_04DA_1 = 163,
		IO_C0_04DA_2 = 164,

		// A/D & D/A
		IO_C0_04AD2DA_1 = 165,
		IO_C0_04AD2DA_2 = 166,

		// THM & RTD
		IO_C0_04THM = 167,
		IO_C0_04RTD = 168,

		// A/D
		IO_C0_08AD_1 = 169,
		IO_C0_08AD_2 = 170,

		// D/A
		IO_C0_08DA_1 = 171,
		IO_C0_08DA_2 = 172,

		// A/D
		IO_C0_16ADH_1 = 173,
		IO_C0_16ADH_2 = 174,

		// D/A
		IO_C0_16DAH_1 = 175,
		IO_C0_16DAH_2 = 176,
	};

	// MQTT composer utility
	public struct MqttTopic
	{
		/// <summary>
		/// In a default-constructed struct, topic is null and address and size are 0.
		/// </summary>
		public string topic;
		public int address;
		public int size;
	};

}

namespace RemotePLC.Utilities.ModuleInfo
{
	// Analog I/O module format
	public struct AnalogValue
	{
		public double dDFValue;
		/// <summary>
		/// UInt16 limits the physical value to 0–65535.
		/// </summary>
		public UInt16 nPhysicalValue;
	};
}
