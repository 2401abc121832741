/*
 * Runs the built Usgen.dll as a child process and checks what it prints and the files it leaves.
 * The directory behind it is a temporary folder, named to the child by DIRECTORY_STORE, and the
 * domain is named by USERDNSDOMAIN. In that folder each container is a subfolder and each object
 * is a text file of 'attribute: value' lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Usgen.Tests
{
    /// <summary>
    /// Starts the built Usgen.dll as its users do, against a fresh directory store per test
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private const string Domain = "corp.example.com";
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty store, which
        /// Dispose deletes.
        /// </summary>
        private readonly string m_Store = Directory.CreateTempSubdirectory("usgen-").FullName;

        public void Dispose()
        {
            Directory.Delete(m_Store, true);
        }

        /// <summary>
        /// The lower-cased container DN, with the domain 'corp.example.com' turned into
        /// 'dc=corp,dc=example,dc=com', is the folder name the store looks up; this one is made on
        /// first use.
        /// </summary>
        private string Users => Path.Combine(m_Store, "cn=users,dc=corp,dc=example,dc=com");

        /// <summary>
        /// Unlike the Users folder, this container folder is never made by the store, so a test
        /// must create it or expect 'no such object'.
        /// </summary>
        private string HR => Path.Combine(m_Store, "ou=hr,dc=corp,dc=example,dc=com");

        /// <summary>
        /// Runs Usgen with the given arguments and returns what it printed
        /// </summary>
        private string Run(string domain, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Usgen.dll"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            // An empty value makes the domain lookup throw, which drives the warning in
            // NotDomainMemberOnlyWarns.
            info.Environment["USERDNSDOMAIN"] = domain;
            info.Environment["DIRECTORY_STORE"] = m_Store;
            using (Process process = Process.Start(info))
            {
                // Both streams are joined, so a message is found whichever stream it went to.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void HelpPrintsUsage()
        {
            Assert.Contains("Add objects: Usgen.exe -a -u|-w <count> [<name>] [<OU>]", Run(Domain, "-h"));
        }

        [Fact]
        public void AddUsersCreatesEnabledUsers()
        {
            Assert.Contains("There are 2 users registered", Run(Domain, "-a", "-u", "2", "Alice"));
            Assert.Equal(new[] { "CN=Alice1", "CN=Alice2" }, Array.ConvertAll(Directory.GetFiles(Users), Path.GetFileName).Order());
            string[] lines = File.ReadAllLines(Path.Combine(Users, "CN=Alice2"));
            Assert.Contains("objectClass: user", lines);
            Assert.Contains("samAccountName: Alice2", lines);
            Assert.Contains("mail: Alice2@corp.example.com", lines);
            // 544 differs from the 546 (0x222) the store writes for a new user without this
            // attribute, so Usgen must have set it.
            Assert.Contains("userAccountControl: 544", lines);
            // Only a non-empty password is checked, since SetPassword stores whatever value it is
            // given.
            Assert.Contains(lines, line => line.StartsWith("unicodePwd: ") && line.Length > "unicodePwd: ".Length);
        }

        [Fact]
        public void AddWorkstationsIntoExistingOu()
        {
            Directory.CreateDirectory(HR);
            Assert.Contains("There are 2 workstations registered", Run(Domain, "-a", "-w", "2", "Ws", "HR"));
            string[] lines = File.ReadAllLines(Path.Combine(HR, "CN=Ws2"));
            Assert.Contains("objectClass: computer", lines);
            Assert.Contains("userAccountControl: 4128", lines);
        }

        [Fact]
        public void RemoveDeletesOnlyMatchingObjects()
        {
            Run(Domain, "-a", "-u", "3", "Alice");
            Run(Domain, "-a", "-u", "1", "Bob");
            Assert.Contains("There are 3 AD objects unregistered", Run(Domain, "-r", "-u", "ali"));
            // Bob1 is still there, yet the test expects this pattern to remove nothing.
            Assert.Contains("There are 0 AD objects unregistered", Run(Domain, "-r", "-u", "n"));
            Assert.Equal(new[] { "CN=Bob1" }, Array.ConvertAll(Directory.GetFiles(Users), Path.GetFileName));
        }

        [Fact]
        public void NotDomainMemberOnlyWarns()
        {
            Assert.Contains("WARNING! This computer is not domain member", Run("", "-a", "-u", "2"));
            // Any container lookup needs the domain, so the store stays empty, without even a
            // Users folder.
            Assert.Empty(Directory.GetFileSystemEntries(m_Store));
        }

        [Theory]
        [InlineData("-x", "-u", "2", "Invalid action argument '-x'")]
        [InlineData("-a", "-x", "2", "Invalid object argument '-x'")]
        [InlineData("-a", "-u", "x", "Invalid count argument: x")]
        public void BadArgumentsAreReported(string action, string type, string count, string message)
        {
            Assert.Contains(message, Run(Domain, action, type, count));
            // An empty store shows that the bad argument stopped the run before any container was
            // looked up.
            Assert.Empty(Directory.GetFileSystemEntries(m_Store));
        }

        [Fact]
        public void AddIntoMissingOuFails()
        {
            Assert.Contains("There is no such object on the server.", Run(Domain, "-a", "-w", "2", "Ws", "HR"));
            Assert.Empty(Directory.GetFileSystemEntries(m_Store));
        }

        [Fact]
        public void AddTakenNameFails()
        {
            Run(Domain, "-a", "-u", "1", "Alice");
            // The second run finds CN=Alice1 already in the folder, so committing the new object
            // fails.
            Assert.Contains("The object already exists.", Run(Domain, "-a", "-u", "1", "Alice"));
        }
    }
}
