using System;
using System.DirectoryServices;
using System.Linq;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Cryptography;
namespace Usgen
{
    class Program
    {
        /// <summary>
        /// Runs before Main, so a domain that cannot be found leaves IsDomain false and m_CNDomain
        /// null. If formatting the name fails, a message is printed and IsDomain is set to false,
        /// so no later path building dereferences a null CNDomain.
        /// </summary>
        static Program()
        {
            IsDomain = CheckDomain();
            if (IsDomain)
            {
                try
                {
                    m_CNDomain = FormatDomainName();
                }
                catch (Exception e)
                {
                    Console.WriteLine("An error has occurred: {0}", e.Message);
                    IsDomain = false;
                }
            }
        }
        /// <summary>
        /// Convert a domain name to the string like 'DC=domain,DC=com'
        /// </summary>
        /// <returns>Formatted domain name</returns>
        private static string FormatDomainName()
        {
            // Each dot-separated label becomes one DC component. For example, "corp.example.com"
            // gives "DC=corp,DC=example,DC=com,".
            string[] domainParts = Domain.GetCurrentDomain().Name.Split('.');
            string result = domainParts.Aggregate(string.Empty,
                (current, s) =>
                    current +
                    $"DC={s},");
            // Drops the trailing comma left by the Aggregate. A name with no dots still yields one
            // "DC=x," entry, so the string is never empty here.
            result = result.Remove(result.Length - 1);
            return result;
        }

        /// <summary>
        /// Check if the current computer is a domain member
        /// </summary>
        /// <returns>true if the computer domain was retrieved, false otherwise</returns>
        private static bool CheckDomain()
        {
            // Only the not-found exception counts as "not a member". Any other failure propagates
            // out of the static constructor and surfaces as a TypeInitializationException.
            try
            {
                Domain.GetComputerDomain();
                return true;
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Domain member flag
        /// </summary>
        static bool IsDomain { get; set; }

        static void Main(string[] args)
        {
            // Accepts action, object type and up to three further values. Help flags and any other
            // count fall through to Usage alike, so the inner check does not change behaviour.
            if (!(args.Length == 2 || args.Length == 3 || args.Length == 4 || args.Length == 5))
            {
                if ((args.Length == 1) && ((args[0] == "-h") || (args[0] == "--h") || (args[0] == "/?")))
                {
                    Usage();
                    return;
                }
                Usage();
                return;
            }
            if (!IsDomain)
            {
                Console.ForegroundColor = ConsoleColor.DarkRed;
                Console.WriteLine("WARNING! This computer is not domain member");
                Console.ResetColor();
                return;
            }
            try
            {
                EAction enAction = GetActionType(args[0]);
                ETargetObjectType enMode = GetObjectType(args[1]);
                // Strips the action and type flags so the Add and Delete handlers see only their
                // own positional arguments.
                string[] commandArgs = new string[args.Length - 2];
                Array.Copy(args, 2, commandArgs, 0, commandArgs.Length);
                switch (enAction)
                {
                    case EAction.Add:
                        AddObjects(enMode, commandArgs);
                        break;
                    case EAction.Delete:
                        RemoveObjects(enMode, commandArgs);
                        break;
                    default:
                        throw new Exception("Invalid action");
                }
            }
            catch (InvalidArgumentException e)
            {
                Console.ForegroundColor = ConsoleColor.DarkRed;
                Console.WriteLine(e.Message);
                Console.ResetColor();
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.DarkRed;
                Console.WriteLine("An error has occurred: '{0}'", e.Message);
                Console.ResetColor();
            }

        }

        /// <summary>
        /// Parse action type
        /// </summary>
        /// <param name="s">Console argument to be parsed</param>
        /// <returns>Parsed action</returns>
        private static EAction GetActionType(string s)
        {
            EAction enAction;
            switch (s)
            {
                case "-a":
                    enAction = EAction.Add;
                    break;
                case "-r":
                    enAction = EAction.Delete;
                    break;
                default:
                    throw new InvalidArgumentException($"Invalid action argument '{s}'");
            }
            return enAction;
        }

        /// <summary>
        /// Parse object type
        /// </summary>
        /// <param name="s">Console argument to be parsed</param>
        /// <returns>Parsed target object type</returns>
        private static ETargetObjectType GetObjectType(string s)
        {
            ETargetObjectType enMode;
            switch (s)
            {
                case "-u":
                    enMode = ETargetObjectType.Users;
                    break;
                case "-w":
                    enMode = ETargetObjectType.Workstations;
                    break;
                default:
                    throw new InvalidArgumentException($"Invalid object argument '{s}'");
            }
            return enMode;
        }

        /// <summary>
        /// Add the users or workstations to AD 
        /// </summary>
        /// <param name="enMode">Object type to be processed</param>
        /// <param name="args">Console arguments to be processed</param>
        private static void AddObjects(ETargetObjectType enMode, string[] args)
        {
            string cnName = "Test" + (enMode == ETargetObjectType.Users ? "User" : "Computer");
            string OU = string.Empty;
            string objectTypeName = enMode == ETargetObjectType.Users ? "users" : "workstations";
            // The 50 is always overwritten, because case 0 throws and every other case either
            // parses a count or returns.
            uint count = 50;

            switch (args.Length)
            {
                case 0:
                    throw new InvalidArgumentException("Invalid argument 'Count'");
                case 1:
                    count = ParseCount(args[0]);
                    break;
                case 2:
                    count = ParseCount(args[0]);
                    cnName = args[1];
                    break;
                case 3:
                    count = ParseCount(args[0]);
                    cnName = args[1];
                    OU = args[2];
                    break;
                default:
                    Usage();
                    return;
            }
            Console.WriteLine("We are going to register {0} {1} with name template like '{2}', OU:{3}", count, objectTypeName, cnName, string.IsNullOrEmpty(OU) ? "Not specified" : OU);
            uint total = 0;
            DirectoryEntry adEntry;
            try
            {
                adEntry = ADEntry(OU, enMode);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error has occurred during initialize DirectoryEntry. Details: '{0}'", e.Message));
            }
            using (adEntry)
            {
                // i is int while count is uint, so the comparison is done in long. A count of 0
                // registers nothing and reports a total of 0.
                for (int i = 1; i <= count; i++)
                {
                    // Names are the template plus a 1-based suffix, for example TestUser1 to
                    // TestUser50. Suffixes are not zero-padded.
                    string cnTmpName = cnName + i.ToString();
                    try
                    {
                        RegisterObjectAD(cnTmpName, enMode, adEntry);
                        total++;
                    }
                    catch (Exception e)
                    {
                        // The first failure aborts the whole run. Objects already created stay in the
                        // directory and the total line is never printed.
                        throw new Exception(string.Format("Adding object with the name '{0}' failed with exception '{1}'", cnTmpName, e.Message));
                    }
                    finally
                    {
                        // Runs even when registration throws, so the progress line can report an i
                        // whose object failed.
                        if (i % 100 == 0)
                        {
                            Console.WriteLine("\tProcessed {0} {1}..", i, objectTypeName);
                        }
                    }
                }
            }
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("There are {0} {1} registered", total, objectTypeName);
            Console.ResetColor();
        }

        /// <summary>
        /// Parse count argument
        /// </summary>
        /// <param name="s">Console argument to be processed</param>
        /// <returns>parsed count number</returns>
        private static uint ParseCount(string s)
        {
            uint count;
            if (!uint.TryParse(s, out count))
            {
                throw new InvalidArgumentException("Invalid count argument: " + s);
            }
            return count;
        }
        /// <summary>
        /// Remove AD objects
        /// </summary>
        /// <param name="enMode">AD object type to be deleted</param>
        /// <param name="args">Console arguments to be processed</param>
        private static void RemoveObjects(ETargetObjectType enMode, string[] args)
        {
            string name = string.Empty;
            string OU = string.Empty;

            switch (args.Length)
            {
                case 0:
                    throw new InvalidArgumentException("Invalid argument. Use mask");
                case 1:
                    name = args[0];
                    UnRegisterObjectAD(name, enMode, OU);
                    return;
                case 2:
                    name = args[0];
                    OU = args[1];
                    UnRegisterObjectAD(name, enMode, OU);
                    return;
                default:
                    Usage();
                    return;
            }
        }
        /// <summary>
        /// Current domain name
        /// </summary>
        private static string CNDomain => m_CNDomain;
        //Current domain name formed like 'DC=domain,DC=com'
        private static readonly string m_CNDomain;

        private static DirectoryEntry ADEntry(string OU, ETargetObjectType enMode)
        {
            //Example for default objects 
            //LDAP://cn=users,dc=domain,dc=com
            string sPath = String.Empty;
            // Without an OU, the default container is used: CN=Users for users, CN=Computers for
            // workstations. The OU text is inserted as-is, so only a single top-level OU can be
            // addressed.
            if (string.IsNullOrEmpty(OU))
            {
                sPath = $"LDAP://CN={(enMode == ETargetObjectType.Users ? "Users" : "Computers" )},{CNDomain.ToLower()}";
            }
            else //Example for the organization unit 'HR'
            {
                //LDAP://OU=HR,dc=domain,dc=com
                sPath = $"LDAP://OU={OU},{CNDomain.ToLower()}";
            }
            return new DirectoryEntry(sPath);
        }
        private static void RegisterObjectAD(string cnName, ETargetObjectType enMode, DirectoryEntry parent)
        {
            if (string.IsNullOrEmpty(cnName))
            {
                throw new Exception("Invalid object name");
            }
            // The object is created in memory and written only on CommitChanges. Disposing it
            // releases the COM wrapper either way.
            using (DirectoryEntry child = parent.Children.Add("CN=" + cnName, enMode == ETargetObjectType.Users ? "user" : "computer"))
            {
                if (enMode == ETargetObjectType.Users)
                {
                    // userPrincipalName gets the bare name, with no @suffix appended.
                    child.Properties["userPrincipalName"].Value = cnName;
                    child.Properties["samAccountName"].Value = cnName;
                    child.Properties["displayname"].Value = cnName;
                    child.Properties["name"].Value = cnName;
                    child.Properties["mail"].Value = cnName + "@" + Domain.GetCurrentDomain().Name;
                }
                else
                {
                    // Written as the account control flags before the first commit. The meaning of
                    // the value is not shown here.
                    child.Properties["userAccountControl"].Value = 0x1020; //reasonable default
                }
                // The user must exist in the directory before SetPassword and the flag change
                // below can be invoked on it.
                child.CommitChanges();
                if (enMode == ETargetObjectType.Users)
                {
                    // Sets a random password that no one is told, so the enabled account has no
                    // empty password to log on with. The fixed prefix gives it the upper and lower
                    // case letter, digit and symbol of a complexity policy. The directory's password
                    // policy may still reject it, which would abort the whole Add run.
                    child.Invoke("SetPassword", new object[] { "Aa1!" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)) });
                    // Now enable the user account
                    Int32 userAccountFlags = (int)child.Properties["userAccountControl"].Value;
                    // The value is read back after the commit so that only the disabled bit
                    // changes and the other flags are kept. A second commit is required to store
                    // it.
                    child.Properties["userAccountControl"].Value = userAccountFlags & ~0x2; // Clear the 0x2 (account disabled) flag
                    child.CommitChanges();
                }
            }
        }
        private static void UnRegisterObjectAD(string mask, ETargetObjectType enMode, string OU)
        {
            if (string.IsNullOrEmpty(mask))
            {
                throw new Exception("Invalid object name");

            }
            // Uses the same container rules as Add, so with no OU only the default Users or
            // Computers container is searched, not the whole domain.
            using DirectoryEntry parent = ADEntry(OU, enMode);
            uint count = 0;
            try
            {
                // A case-insensitive substring match on the entry's Name without its "CN=" prefix.
                // The matches are listed before the first is removed, so the Children collection
                // is not changed while it is being enumerated.
                foreach (DirectoryEntry entry in parent.Children.Cast<DirectoryEntry>().Where(entry => entry.Name.Substring(entry.Name.IndexOf('=') + 1).ToUpper().Trim().Contains(mask.ToUpper().Trim())).ToList())
                {
                    parent.Children.Remove(entry);
                    entry.Dispose();
                    count++;
                    if (count % 100 == 0)
                    {
                        Console.WriteLine("\tProcessed {0} objects..", count);
                    }

                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Unregistering AD object with '{0}' failed with exception. Description: {1}", mask, e.Message));
            }
            finally
            {
                // Runs on failure too, so the count of objects removed before the error is still
                // reported.
                Console.WriteLine("There are {0} AD objects unregistered", count);
            }
        }

        /// <summary>
        /// Utility usage
        /// </summary>
        static void Usage()
        {
            string programName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".exe";
            Console.ForegroundColor = ConsoleColor.DarkMagenta;
            Console.WriteLine("This program can add and remove users and workstations in the current domain.");
            Console.ResetColor();
            Console.WriteLine("Add objects: {0} -a -u|-w <count> [<name>] [<OU>]", programName);
            Console.WriteLine("Remove objects: {0} -r -u|-w <name> [<OU>]", programName);
            Console.WriteLine("\tArguments:");
            Console.WriteLine("\t-a\tAdd objects");
            Console.WriteLine("\t-r\tRemove objects");
            Console.WriteLine("\t-u\tUsers");
            Console.WriteLine("\t-w\tWorkstations");
            Console.WriteLine("\t<name>\tObject name template");
            Console.WriteLine("\t<count>\tObjects count");
            Console.WriteLine("\t<OU>\tOrganization unit name");
            Console.WriteLine("Examples:\n");
            Console.WriteLine("Add 50 users with default names like \"TestUserX\" run: {0} -a -u 50", programName);
            Console.WriteLine("Add 15 workstations with prefix name 'TestComp': {0} -a -w 15 \"TestComp\"", programName);
            Console.WriteLine("Add 100 workstations with name like 'TestStation' in OU \"HR\": {0} -a -w 100 \"TestStation\" \"HR\"", programName);
            Console.WriteLine("Remove all workstations with the name like 'TestSt': {0} -r -w \"TestSt\"", programName);
            Console.WriteLine("Remove all workstations with the name like 'TestSt' from OU \"HR\": {0} -r -w \"TestSt\" \"HR\"", programName);
        }
    }
}
