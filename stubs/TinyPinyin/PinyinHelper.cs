// Stand-in for the TinyPinyin library (not served by the package registry), used by ElviTor.Libs' Text.ToPinYin.
// Initials come from the GB2312 level-1 table, whose characters are ordered by pinyin.
using System.Text;

namespace TinyPinyin
{
    public static class PinyinHelper
    {
        // First GB2312 code of each initial's range; the last entry closes the level-1 table.
        private static readonly int[] Bounds = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8, 0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1, 0xD7FA };
        private const string Initials = "ABCDEFGHJKLMNOPQRSTWXYZ";
        private static readonly Encoding Gb2312;

        static PinyinHelper()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Gb2312 = Encoding.GetEncoding("GB2312");
        }

        /// <summary>
        /// Upper-case pinyin initial of each Chinese character; every other character is kept.
        /// </summary>
        public static string GetPinyinInitials(string str)
        {
            var sb = new StringBuilder();
            foreach (var c in str)
            {
                sb.Append(GetInitial(c));
            }
            return sb.ToString();
        }

        private static char GetInitial(char c)
        {
            if (c < 0x4E00 || c > 0x9FFF) return c;
            var bytes = Gb2312.GetBytes(c.ToString());
            if (bytes.Length != 2) return c;
            int code = bytes[0] << 8 | bytes[1];
            for (int i = 0; i < Initials.Length; i++)
            {
                if (code >= Bounds[i] && code < Bounds[i + 1]) return Initials[i];
            }
            return c;
        }
    }
}
