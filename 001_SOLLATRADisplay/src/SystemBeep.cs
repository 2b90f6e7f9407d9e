/*
 * Wraps the Win32 Beep and MessageBeep calls, with an enum of the MessageBeep sound types.
 */
using System.Runtime.InteropServices;

namespace SOLLATRA.Display {
	public class SystemBeep {
		[DllImport("Kernel32.dll", SetLastError = true)]
		public static extern bool Beep(uint frequency, uint duration);

		[DllImport("User32.dll")]
		public static extern bool MessageBeep(uint beepType);

		public enum BeepTypes:int {
			Simple			  = -1,
			Ok				  = 0x00000000,
			IconHand		  = 0x00000010,
			IconQuestion	  = 0x00000020,
			IconExclamation	  = 0x00000030,
			IconAsterisk	  = 0x00000040
		}
		
		public static void MessageBeep(BeepTypes type) {
			// Casting Simple, which is -1, to uint gives 0xFFFFFFFF.
			MessageBeep((uint)type);
		}
	}
}
