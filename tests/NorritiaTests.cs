using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using norritia;
using Xunit;

namespace tests
{
    public class NorritiaTests
    {
        /// <summary>
        /// Form1 calls the service on this port, and CallbackTests repeats the number, so service
        /// StandIns cannot run in two tests at once.
        /// </summary>
        const int ServicePort = 18731;
        const string Error = "در انجام عملیات مشکلی وجود دارد .مجددا تلاش نمایید. باتشکر";
        const string NoInternet = "برای استفاده از این امکانات نیاز به اینترنت دارید ";

        /// <summary>Creates Form1 as Program does, from the install folder, and shows it.</summary>
        internal static Form1 Open(TestInstall install)
        {
            // Set before the constructor, which runs as if started from the install folder.
            Directory.SetCurrentDirectory(install.Dir);
            Form1 form = null;
            // The only box the constructor may show is the warning on a machine without network.
            Assert.All(Dialogs.Shown(() => form = new Form1()), text => Assert.Equal(NoInternet, text));
            form.Show();
            return form;
        }

        internal static List<string> Click(Form1 form, string button)
        {
            // The buttons are private fields, so the name must match the field name in Form1.
            Button b = (Button)typeof(Form1).GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // PerformClick runs the handler synchronously, so every box it opens is collected
            // before this returns.
            return Dialogs.Shown(b.PerformClick);
        }

        /// <summary>
        /// lines is the body of a JSON array of {number, free} objects. gold holds members mapping
        /// a serial to its end date. words holds the access word each service operation expects.
        /// </summary>
        internal static string ServiceData(string lines, string gold = "") =>
            "{\"words\": {\"andgetcall\": \"SERVICE_PASSWORD_1\", \"checktala\": \"SERVICE_PASSWORD_2\", \"getmisscall\": \"SERVICE_PASSWORD_3\"}, \"lines\": [" + lines + "], \"gold\": {" + gold + "}, "
            + "\"messages\": {\"nofree\": \"all busy$later\", \"notgold\": \"no gold\", \"registered\": \"we will call\"}}";

        [Fact]
        public void StartOpensTheWindowWithItsTwoButtons()
        {
            using (TestInstall install = new TestInstall(new Dictionary<int, string>()))
            using (Form1 form = Open(install))
            {
                Assert.True(form.Visible);
                Assert.Equal("تماس هوشمند با تیم پشتیبانی نمونه", form.Text);
                Assert.Equal(new[] { "نیاز به پشتیبانی دارم با من تماس بگیرید (مختص دارندگان اشتراک طلایی)", "شماره های آزاد تیم پشتیبانی رو اعلام کن" },
                    new[] { form.Controls[0].Text, form.Controls[1].Text });
            }
        }

        [Fact]
        public void Button1ShowsTheFreeLinesOrTheErrorMessage()
        {
            using (TestInstall install = new TestInstall(new Dictionary<int, string>()))
            using (Form1 form = Open(install))
            {
                // Only the free numbers 111 and 333 appear, in order; the busy 222 is left out.
                using (new StandIn("support_service.py", ServicePort, ServiceData("{\"number\": \"111\", \"free\": true}, {\"number\": \"222\", \"free\": false}, {\"number\": \"333\", \"free\": true}")))
                {
                    string shown = Assert.Single(Click(form, "button1"));
                    Assert.StartsWith("مشتري گرامي " + Environment.NewLine, shown);
                    Assert.EndsWith("شماره های زیر آماده پاسخگویی به شما هستند" + Environment.NewLine + "111" + Environment.NewLine + "333" + Environment.NewLine, shown);
                }
                // The service refuses a wrong access word.
                using (new StandIn("support_service.py", ServicePort, ServiceData("{\"number\": \"111\", \"free\": true}").Replace("SERVICE_PASSWORD_1", "another word")))
                    Assert.Equal(new[] { Error, Error }, Click(form, "button1"));
            }
        }

        [Fact]
        public void ServiceRepliesAreTurnedIntoText()
        {
            MethodInfo extract = typeof(Form1).GetMethod("extractwebresult", BindingFlags.NonPublic | BindingFlags.Instance);
            Form1 form = null;
            // Boxes from the constructor are ignored; this test only parses replies.
            Dialogs.Shown(() => form = new Form1());
            using (form)
            {
                // Each reply gets the XML header and opening string element the service sends.
                Func<string, string> text = reply => (string)extract.Invoke(form, new object[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">" + reply });
                // The "Message;,;" prefix and the trailing ";</string>" are dropped, and "$"
                // becomes a line break.
                Assert.Equal("all busy" + Environment.NewLine + "later", text("Message;,;all busy$later;</string>"));
                Assert.Equal("NewMessage:we will" + Environment.NewLine + "call", text("NewMessage:we will$call</string>"));
                // A reply without "</string>" gives an empty string.
                Assert.Equal("", text("NewMessage:cut short"));
                // The button 1 test reads a list of free lines end to end.
                // A list or message cut short throws, and getfromhttp shows its error message.
                Assert.IsType<ArgumentOutOfRangeException>(Assert.Throws<TargetInvocationException>(() => text("LOGok;,;111;,;222")).InnerException);
            }
        }
    }
}
