using System;

namespace lib.Consts
{
	// Kinds of log message; they share Common.OutputAppendText's level mask with the game's own bits.
	[Flags]
	public enum LogLevel : uint
	{
		INFO = 0x00000002u,
		WARNING = 0x00000004u,
		ONE_TIME = 0x40000000u,
		FORCE_CONSOLE = 0x80000000u
	}
}
