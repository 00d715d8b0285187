/*
 * Finds the project folder by walking up from the test's base directory until src\Email.csproj
 * exists. It then collects every id passed as a literal to ResourceLoader.LoadString in the
 * sources under src, and fails listing each id that loads as null or empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cyrofen.GoldenGate.Share.Email;
using Xunit;

namespace Email.Tests
{
    public class StringsTests
    {
        [Fact]
        public void EveryLoadedStringIdResolves()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "src", "Email.csproj")))
            {
                folder = folder.Parent;
            }

            // The pattern matches only literal ids without quotes, so ids passed as variables are
            // not checked.
            string[] missing = Directory.GetFiles(Path.Combine(folder.FullName, "src"), "*.cs", SearchOption.AllDirectories)
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "ResourceLoader\\.LoadString\\(\"([^\"]+)\"\\)").Cast<Match>())
                .Select(match => match.Groups[1].Value)
                .Distinct()
                .Where(id => string.IsNullOrEmpty(ResourceLoader.LoadString(id)))
                .ToArray();

            Assert.Empty(missing);
        }
    }
}
