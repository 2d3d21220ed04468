using System.Text;

namespace item.Shared
{
    public static class StringExtensions
    {
        /// <summary>
        /// Writes control characters as escape sequences, so that a telegram shows on one log line.
        /// </summary>
        public static string ToLiteral(this string input)
        {
            StringBuilder literal = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                switch (c)
                {
                    case '\r': literal.Append(@"\r"); break;
                    case '\n': literal.Append(@"\n"); break;
                    case '\t': literal.Append(@"\t"); break;
                    case '\0': literal.Append(@"\0"); break;
                    // Doubling the backslash keeps a real backslash followed by n distinct from an
                    // escaped newline.
                    case '\\': literal.Append(@"\\"); break;
                    default:
                        if (char.IsControl(c)) literal.Append($"\\u{(int)c:x4}");
                        else literal.Append(c);
                        break;
                }
            }
            return literal.ToString();
        }
    }
}
