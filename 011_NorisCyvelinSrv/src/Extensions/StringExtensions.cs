/*
 * Left and Right return at most length characters from the start or end of the string. Zero or a
 * negative length gives an empty string.
 */
using System;
using System.Linq;

namespace Noris.Cyvelin.Srv.Extensions
{
    public static class StringExtensions
    {
        public static string Left(this string source, int length) => new string(source.Take(length).ToArray());

        public static string Right(this string source, int length) => new string(source.Reverse().Take(length).Reverse().ToArray());
    }
}
