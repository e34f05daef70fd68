/*
 * Integer codes for NFC tag types, with two alias names mapping to types 2 and 5.
 */
namespace caltatra.DevTools.DataStructures.NFC
{
	public class NfcTagTypes
	{
		public const int TagType1 = 1;
		public const int TagType2 = 2;
		public const int TagType3 = 3;
		public const int TagType4 = 4;
		public const int TagType5 = 5;
		public const int NfcTagType2 = TagType2;
		public const int NfcTagType5Unknown = TagType5;
	}
}
