using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using norritia;
using Xunit;

namespace tests
{
    /// <summary>Button 2: the serial from the product database or the fallback file, then the gold subscription and the callback.</summary>
    public class CallbackTests
    {
        const string Notice = "لطفا از این امکان فقط وقتی استفاده نمایید که دارای مشکل اضطراری هستید و امکان تماس با تیم پشتیبانی فراهم نبوده است. با تشکر";
        /// <summary>
        /// Each database StandIn takes a fresh port, so one still shutting down cannot answer a
        /// later test.
        /// </summary>
        static int nextPort = 18740;

        /// <summary>Settings naming a data path, with fields 3, 6, 7 and 8 pointing at the database stand-in; fields 9 and 10 point nowhere.</summary>
        static Dictionary<int, string> Settings(string dataPath, int port) => new Dictionary<int, string>
        {
            [3] = "127.0.0.1", [4] = dataPath, [6] = "SQLEXPRESS," + port, [7] = "acc", [8] = "Acc-Pass", [9] = "127.0.0.1", [10] = "NONE,1",
        };

        /// <summary>The database stand-in's data: one login, and databases each with a conf row holding a serial.</summary>
        static StandIn Database(int port, string user, string password, params string[] databaseAndSerial)
        {
            // databaseAndSerial holds pairs of name and serial, so its length must be even. Each
            // conf has two rows: one with an empty gfontname and "X", then the serial under
            // gfontname "Tahoma".
            string databases = "";
            for (int n = 0; n < databaseAndSerial.Length; n += 2)
                databases += (n > 0 ? ", " : "") + "\"" + databaseAndSerial[n] + "\": {\"masterkey\": \"MASTER_KEY_PASSWORD\", \"conf\": [{\"gfontname\": \"\", \"newcol1\": \"X\"}, {\"gfontname\": \"Tahoma\", \"newcol1\": \"" + databaseAndSerial[n + 1] + "\"}]}";
            return new StandIn("sql_server.py", port, "{\"logins\": {\"" + user + "\": \"" + password + "\"}, \"databases\": {" + databases + "}}");
        }

        /// <summary>
        /// Calls the private getconfserial directly, then disposes the form.
        /// </summary>
        static string Serial(TestInstall install)
        {
            using (Form1 form = NorritiaTests.Open(install))
                return (string)typeof(Form1).GetMethod("getconfserial", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
        }

        [Fact]
        public void Button2RegistersTheCallbackForARunningGoldSubscription()
        {
            // The service listens on the fixed port 18731 that Form1 calls. Its gold entry for
            // BAS12345 ends on the first 10 characters of getshamsidate(0, 0, 0), so the
            // subscription still counts as running. The database serial wins over the file's
            // BAS99999.
            int port = nextPort++;
            // The data path D:\Acc\510 gives the database name bas90_data_D##Acc#510: the drive
            // letter, "#", then the rest with each backslash turned into "#".
            using (StandIn database = Database(port, "acc", "Acc-Pass", "bas90_data_D##Acc#510", "T12345678901"))
            using (StandIn service = new StandIn("support_service.py", 18731, NorritiaTests.ServiceData("", "\"BAS12345\": \"" + Form1.getshamsidate(0, 0, 0).Substring(0, 10) + "\"")))
            using (TestInstall install = new TestInstall(Settings(@"D:\Acc\510", port), "BAS99999"))
            using (Form1 form = NorritiaTests.Open(install))
            {
                Assert.Equal(new[] { Notice, "we will call" }, NorritiaTests.Click(form, "button2"));
                // A second click on the same form gets the notice again but a different reply from
                // the service than the first registration.
                Assert.Equal(new[] { Notice, "درخواست شما قبلا ثبت شده است" }, NorritiaTests.Click(form, "button2"));
            }
        }

        [Fact]
        public void TheSettingsChooseTheDatabaseAndLogin()
        {
            // A data path in field 4 takes fields 3, 6, 7 and 8; hes90 wins over hog90, bas90 is the default.
            foreach (string[] product in new[] { new[] { null, "bas90" }, new[] { "hog90.exe", "hog90" }, new[] { "hes90.exe", "hes90" } })
            {
                int port = nextPort++;
                using (Database(port, "acc", "Acc-Pass", product[1] + "_data_D##Acc#510", "T12345678901"))
                using (TestInstall install = new TestInstall(Settings(@"D:\Acc\510", port), "BAS99999", product[0]))
                {
                    // hog90.exe also exists here, so hes90 has to win while both are present.
                    if (product[0] == "hes90.exe") File.WriteAllText(Path.Combine(install.Dir, "hog90.exe"), "");
                    Assert.Equal("BAS12345", Serial(install));
                }
            }
            // An empty field 4, or one naming the install folder itself, keeps fields 9 and 10, the default login, and the database named after the install folder.
            foreach (string dataPath in new[] { "", Path.Combine(Path.GetTempPath(), "same-" + nextPort) })
            {
                // For an install folder C:\t\x the expected database is bas90_data_C##t#x.
                int defaultPort = nextPort++;
                // Field 3 names an address nothing listens on, and fields 6 and 8 are absent. Only
                // fields 9 and 10 with the login "sa" can reach the database. A non-empty dataPath
                // is also the install folder.
                using (TestInstall install = new TestInstall(new Dictionary<int, string> { [3] = "127.0.0.2", [4] = dataPath, [7] = "acc", [9] = "127.0.0.1", [10] = "SQLEXPRESS," + defaultPort }, "BAS99999", null, dataPath == "" ? null : dataPath))
                using (Database(defaultPort, "sa", "SQL_PASSWORD_PLACEHOLDER", ("bas90_data_" + install.Dir.Substring(0, 1) + "#" + install.Dir.Substring(2)).Replace(@"\", "#"), "T12345678901"))
                    Assert.Equal("BAS12345", Serial(install));
            }
        }

        [Fact]
        public void TheSerialComesFromTheDatabaseOrTheFallbackFile()
        {
            int port = nextPort++;
            // One server holds three databases whose names differ only in the last part of the
            // data path.
            using (Database(port, "acc", "Acc-Pass", "bas90_data_D##T", "T12345678901", "bas90_data_D##U", "U00637999999", "bas90_data_D##P", "AB123456"))
            {
                // The expected serials for each database serial are T12345678901 to BAS12345,
                // U00637999999 to BSL00637, and AB123456 kept as it is. "Missing" has no database,
                // so the fallback file's BAS99999 is used.
                foreach (string[] expected in new[] { new[] { "T", "BAS12345" }, new[] { "U", "BSL00637" }, new[] { "P", "AB123456" }, new[] { "Missing", "BAS99999" } })
                    using (TestInstall install = new TestInstall(Settings(@"D:\" + expected[0], port), "BAS99999"))
                        Assert.Equal(expected[1], Serial(install));
                // A database that refuses and a fallback serial of the wrong length.
                using (TestInstall install = new TestInstall(Settings(@"D:\Missing", port), "BAS9999"))
                using (Form1 form = NorritiaTests.Open(install))
                    Assert.Equal(new[] { "سریال نرم افزار شناخته نشد/حتما این برنامه را در فولدر اصلی نرم افزار نمونه قرار داده و از آنجا اجرا نمایید " }, NorritiaTests.Click(form, "button2"));
            }
        }

        [Fact]
        public void Button2RefusesWithoutARunningGoldSubscription()
        {
            // This install has no fallback serial, so the serial comes only from the database.
            int port = nextPort++;
            using (Database(port, "acc", "Acc-Pass", "bas90_data_D##Acc#510", "T12345678901"))
            using (TestInstall install = new TestInstall(Settings(@"D:\Acc\510", port)))
            using (Form1 form = NorritiaTests.Open(install))
            {
                // An unknown serial has no end date: the answer is too short.
                using (new StandIn("support_service.py", 18731, NorritiaTests.ServiceData("")))
                    Assert.Equal(new[] { "ارتباط با کلوپ نمونه برقرار نشد/با تماس هوشمند با تیم نمونه تماس بگیرید" }, NorritiaTests.Click(form, "button2"));
                // The gold entry exists, but its end date does not count as a running
                // subscription.
                using (new StandIn("support_service.py", 18731, NorritiaTests.ServiceData("", "\"BAS12345\": \"1400/01/01\"")))
                    Assert.Equal(new[] { "این امکان مختص دارندگان اشتراک طلایی است ، لطفا با استفاده از تماس هوشمند با تیم نمونه تماس بگیرید و یا با استفاده از سیستم تیکتنیگ سپاس نمونه پیغام خود را ارسال نمایید" }, NorritiaTests.Click(form, "button2"));
            }
        }
    }
}
