/*
 * Shows a two-button support window: one button fetches the support team's free phone numbers from
 * a web service, the other files a call-back request for subscribers. The constructor allows only
 * one running instance. It then builds a SQL Server connection string in constr from the working
 * directory and from fields that getregnew decodes out of a settings file under the icon folder.
 * The call-back button uses constr in getconfserial to read and shorten the product serial. It
 * then checks the subscription end date returned by the service against today's Persian calendar
 * date from getshamsidate. All web calls go through getfromhttp, which hands the raw reply to
 * extractwebresult.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Globalization;
using System.Diagnostics;

namespace norritia
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs once at start-up, and every later click depends on the fields it fills, above all
        /// constr. Any exception after the template is assigned is swallowed, so constr can keep
        /// unreplaced template tokens. constr stays empty only when something throws before that
        /// assignment, which is the case button2_Click tests for.
        /// </summary>
        public Form1()
        {
            // Creates the two buttons and wires their Click handlers before the instance check can
            // end the process.
            InitializeComponent();
            // The process name without extension, "norritia", is the form GetProcessesByName
            // expects.
            string processName = Process.GetCurrentProcess().ProcessName;
            // Count the running processes that share this executable's name
            Process[] processes = Process.GetProcessesByName(processName);

            // quit if another instance is already running
            if (processes.Length >= 2)
            {
                // GetProcessesByName includes this process, so a count of two or more means
                // another copy is already running. The process then ends at once with exit code
                // 10, and the form is never shown.
                Environment.Exit(10);
            }

            try
            {
                // Only warns, with a message that internet access is needed. Start-up goes on
                // either way, and the web calls fail later inside getfromhttp.
                if (!IsAvailableNetworkActive())
                {
                    MessageBox.Show("برای استفاده از این امکانات نیاز به اینترنت دارید ");
                }
                // Template whose words instance, database, sauser and passsh are swapped for the
                // real values at the end of this block.
                constr = "Data Source=instance;Initial Catalog=database;Persist Security Info=true;User ID=sauser;password=passsh";
                // The working directory is taken to be the installed program folder. The settings
                // file, the two executable probes and the serial fallback file are all looked up
                // under it.
                curdir = Directory.GetCurrentDirectory();
                // When the program runs from this one build folder, a fixed folder is used
                // instead, so the lookups below still find a program folder.
                if (curdir.Equals(@"H:\solvonex\norritia\bin\Debug"))
                {
                    curdir = @"d:\example\510";
                }
                // Picks the database name prefix from the executable found in the folder.
                // hes90.exe is checked before hog90.exe, and bas90 is used when neither exists.
                string prefixdbname = "bas90";
                if (File.Exists(curdir + "\\hes90.exe"))
                {
                    prefixdbname = "hes90";
                }
                else if (File.Exists(curdir + "\\hog90.exe"))
                {
                    prefixdbname = "hog90";
                }
                // Builds the name from the drive letter and the path after the colon, with every
                // backslash turned into #. Example: D:\App\Data with no probe file gives
                // bas90_data_D, then bas90_data_D#, then bas90_data_D#\App\Data, and finally
                // bas90_data_D##App#Data.
                databasename = prefixdbname + "_data_" + curdir.Substring(0, 1);
                databasename += "#";
                databasename += curdir.Substring(2);
                databasename = databasename.Replace(@"\", "#");
                // The server comes from field 9 and the instance from field 10 of the settings
                // file, joined as server\instance. If the file cannot be read, both fields are
                // empty and the result is a lone backslash.
                sqlinstance = getregnew(9, curdir);
                sqlinstance = sqlinstance + @"\" + getregnew(10, curdir);
                // Field 4 is a data folder stored in the settings file. It is compared with curdir
                // by exact, case-sensitive string equality.
                string dbdata = getregnew(4, curdir);
                // Fields 3, 6, 7 and 8 replace the default server, instance and login only when
                // field 4 names a data path different from the working directory. An empty field
                // 4 keeps the defaults.
                if (dbdata.Length>0 && !dbdata.Equals(curdir))
                {
                    // The server from field 3 replaces the field 9 value. The instance name from
                    // field 6 is appended to it after the login fields are read.
                    sqlinstance = getregnew(3, curdir);
                    if (dbdata.Length< 1)
                    {
                        dbdata = getregnew(5, curdir);
                    }
                    // Login name and password come from fields 7 and 8, replacing the sa default
                    // and the built-in password.
                    sqlusername = getregnew(7, curdir);
                    sqlpassword = getregnew(8, curdir);
                    string sqlservname = getregnew(6, curdir);
                    sqlinstance = sqlinstance + @"\" + sqlservname;
                    // The database name is rebuilt from the field 4 folder in the same drive#path
                    // form used for curdir. A folder shorter than two characters makes Substring
                    // throw; the exception is swallowed, and constr keeps its template words.
                    databasename =  dbdata;
                    databasename = prefixdbname + "_data_" + dbdata.Substring(0, 1);
                    databasename += "#";
                    databasename += dbdata.Substring(2);
                    databasename = databasename.Replace(@"\", "#");

                }
                // Fills the template's four words. An empty field 7 leaves the user ID empty
                // rather than sa, because the replacement is made unconditionally.
                constr = constr.Replace("database", databasename);
                constr = constr.Replace("instance", sqlinstance);
                constr = constr.Replace("sauser", sqlusername);
                constr = constr.Replace("passsh", sqlpassword);
            }
            catch (Exception)
            {
            }

        }



        /// <summary>
        /// Program folder resolved by the constructor; getconfserial looks for its fallback file
        /// under it.
        /// </summary>
        string curdir = "";
        /// <summary>
        /// Server and instance text placed in Data Source, in server\instance form.
        /// </summary>
        string sqlinstance = "";
        /// <summary>
        /// Database name in prefix_data_drive#path form, placed in Initial Catalog.
        /// </summary>
        string databasename = "";
        /// <summary>
        /// Default SQL login, kept unless settings field 4 names a data folder other than curdir.
        /// </summary>
        string sqlusername = "sa";
        /// <summary>
        /// Default SQL password paired with the sa login, replaced by field 8 only in that same
        /// field 4 branch.
        /// </summary>
        string sqlpassword = @"SQL_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Finished connection string. It is empty only when the constructor threw before assigning
        /// the template, which button2_Click treats as no database access.
        /// </summary>
        string constr = "";

        /// <summary>
        /// Asks the service for the free support numbers. An empty reply means getfromhttp already
        /// showed its own error, in which case this handler shows a second one, or that the reply
        /// carried no text.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string reply = getfromhttp("andgetcall?str=SERVICE_PASSWORD_1;");
            if (reply.Length > 0)
            {
                MessageBox.Show(reply);
            }
            else
                MessageBox.Show("در انجام عملیات مشکلی وجود دارد .مجددا تلاش نمایید. باتشکر");

        }
        /// <summary>
        /// Turns the XML-wrapped reply into display text, choosing one of three formats by marker.
        /// The formats are a Message;,; reply, a LOGok;,; list of phone numbers, or any other reply
        /// whose text sits inside the string element. The method is only called inside
        /// getfromhttp's try block, so a reply that makes a Substring call throw ends as
        /// getfromhttp's generic error.
        /// </summary>
        string extractwebresult(string reply)
        {
            string text = "";
            // <?xml version="1.0" encoding="utf-8"?>
            //<string xmlns="http://tempuri.org/"></string>
            if (reply.IndexOf("Message;,;") > 0)
            {
                // Text starts after the ten-character Message;,; marker and is cut so that the
                // single character just before </string> is not kept.
                text = reply.Substring(reply.IndexOf("Message;,;") + 10);
                text = text.Substring(0, text.IndexOf("</string>") - 1);
            }
            else
                if (reply.IndexOf("LOGok;,;") > 0)
            {
                // Greeting and advice lines shown above the phone list, each ending with a line
                // break.
                string message = @"مشتري گرامي "+ Environment.NewLine;
                message = message + @"توصیه می کنیم برای تسهیل در استفاده از تماس هوشمند ،از کلوپ نمونه به آدرس زیر آپ کلوپ نمونه را روی موبایل خود نصب نمایید " + Environment.NewLine;
                message = message + @"www.jalvalio.example" + Environment.NewLine;
                message = message + @"با استفاده از این اَپ موبایل شما اتوماتیک با کارشناس آماده خدمات تماس خواهد گرفت و نیازی به شماره گیری توسط شما نخواهد بود" + Environment.NewLine;
                message = message + @"در عین حال هم اکنون اگر مشتری دیگری تماس نگیرد ، شماره های زیر آماده پاسخگویی به شما هستند" + Environment.NewLine;

                // The offset 5 is shorter than the eight-character LOGok;,; marker. Text therefore
                // starts at the marker's own trailing ;,; separator, which the loop below expects
                // to find first.
                text = reply.Substring(reply.IndexOf("LOGok;,;") + 5);
                text = text.Substring(0, text.IndexOf("</string>"));
                string phone = "";
                // Each pass drops everything up to and including the next ;,; and takes the text
                // up to the following ;,; as one phone number. It keeps text from that separator
                // on and stops when only a bare ;,; remains. Example: ;,;111;,;222;,; yields 111,
                // then 222, then stops. A last number without a closing ;,; makes IndexOf return
                // -1 and Substring throw.
                while (text.IndexOf(";,;") > -1)
                {
                    text = text.Substring(text.IndexOf(";,;") + 3);
                    phone = text.Substring(0, text.IndexOf(";,;"));
                    text = text.Substring(text.IndexOf(";,;"));
                    message = message + phone + Environment.NewLine;
                    if (text.Equals(@";,;"))
                        break;
                }
                if (message.Length > 0)
                    text = message;

            }
            else
            {
                // <?xml version="1.0" encoding="utf-8"?>
                //<string xmlns="http://tempuri.org/">...</string>
                text = reply.Substring(reply.IndexOf("tempuri.org") + 14);
                // The offset 14 skips the eleven characters of tempuri.org plus the three
                // characters /"> that close the opening tag. A reply without a closing </string>
                // yields empty text.
                if (text.IndexOf("</string>") > -1)
                    text = text.Substring(0, text.IndexOf("</string>"));
                else
                    text = "";
            }
            // The service marks line breaks with $, and this applies to all three formats.
            text = text.Replace("$", Environment.NewLine);

            return text;
        }
        /// <summary>
        /// Reads the product serial from the database and reduces it to eight characters. If that
        /// fails in any way, it falls back to the text of a file under the icon folder. It needs
        /// constr from the constructor. Every database error is swallowed, so a caller only sees a
        /// result whose length is not eight.
        /// </summary>
        string getconfserial()
        {
            string confserial = "";
            SqlConnection serialconnection = new SqlConnection();
            try
            {
                // A constr still carrying template words fails at Open and lands in the catch,
                // leaving confserial empty.
                serialconnection.ConnectionString = constr;
                serialconnection.Open();
                SqlCommand sqlcmd = new SqlCommand(@"", serialconnection);
                sqlcmd.CommandType = CommandType.Text;

                // The master key must be open before the certificate and symmetric key can be
                // created or opened, so these steps run in this order. The IF NOT EXISTS guards
                // make the create steps do nothing when the objects already exist.
                sqlcmd.CommandText = "OPEN MASTER KEY DECRYPTION BY PASSWORD='MASTER_KEY_PASSWORD'";
                sqlcmd.ExecuteNonQuery();
                sqlcmd.CommandText = "IF NOT EXISTS(SELECT * FROM sys.certificates WHERE name='jalvalio1')CREATE CERTIFICATE jalvalio1 WITH SUBJECT = 'Example softwares'";
                sqlcmd.ExecuteNonQuery();
                sqlcmd.CommandText = "IF NOT EXISTS(SELECT * FROM sys.symmetric_keys WHERE name='jalvalio1_key')CREATE SYMMETRIC KEY jalvalio1_key WITH ALGORITHM=DES ENCRYPTION BY CERTIFICATE jalvalio1";
                sqlcmd.ExecuteNonQuery();
                sqlcmd.CommandText = "OPEN SYMMETRIC KEY jalvalio1_key DECRYPTION BY CERTIFICATE jalvalio1";
                sqlcmd.ExecuteNonQuery();

                string decser;
                // Decrypts newcol1 from conf rows whose gfontname is not empty. The symmetric key
                // opened just above must still be open on this connection for DecryptByKey to
                // work.
                decser = @"select CONVERT(nvarchar, DecryptByKey(newcol1)) as 'serial'  from conf where len(gfontname)>0";

                sqlcmd.CommandText = decser;
                SqlDataReader readchk;
                readchk = sqlcmd.ExecuteReader();
                // Only the first matching row is read.
                if (readchk.HasRows)
                {
                    readchk.Read();
                    // A NULL serial cannot be cast to string. The exception is caught and
                    // confserial stays empty, which leads to the file fallback below.
                    confserial = (string)readchk["serial"];
                    // Serials longer than five characters that contain T or U are cut to a
                    // three-letter prefix plus characters 1 to 5, giving exactly eight characters.
                    // Example: T12345abcd becomes BAS12345, while 00637 or 04155 in those
                    // positions gives the BSL prefix instead. Taking four characters from index 6
                    // throws for serials shorter than ten characters, so such a serial keeps its
                    // raw decrypted value.
                    if (confserial.Length > 5 && (confserial.IndexOf("T") > -1 || confserial.IndexOf("U") > -1))
                    {
                        string xxx = confserial.Substring(6, 4);
                        if (confserial.Substring(1, 5).Equals(@"00637")||confserial.Substring(1, 5).Equals(@"04155"))
                        {
                            confserial = @"BSL"+confserial.Substring(1, 5);

                        }
                        else
                        {
                            confserial = @"BAS" + confserial.Substring(1, 5);
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
            // Close sits outside the try, so it runs on every path; closing the connection also
            // ends the open data reader.
            serialconnection.Close();
            // Any length other than eight, including empty, triggers the fallback: the whole text
            // of libeay321.dll under the icon folder, with line breaks removed. If that file is
            // missing, the non-eight-character value is returned and button2_Click rejects it.
            if (!(confserial.Length == 8))
            {
                if (File.Exists(curdir + @"\icon\libeay321.dll"))
                {
                    confserial = File.ReadAllText(curdir + @"\icon\libeay321.dll").Replace(Environment.NewLine,@"");
                }
            }
            return confserial;
        }

        /// <summary>
        /// Decodes one field from the settings file sefsend.png under the given folder. The file is
        /// read as text made of three-digit decimal groups, each group being the code of one
        /// character. A leading 000 is added, so group i of the loop is the file's group i minus
        /// one, and group 0 is always character 0. Fields 3 to 16 each have a fixed list of
        /// positions, whose characters are joined in ascending position order; the character with
        /// code 255 ends a field early. A read or parse error returns whatever was gathered so far.
        /// </summary>
        string getregnew(int typ, string curdir)
        {
            string retstr = "";
            try
            {
                // The path comes from the folder argument, not the curdir field, although the
                // constructor passes the same value.
                string settings = File.ReadAllText(curdir + @"\icon\sefsend.png");
                string triple = "";
                settings = "000" + settings;
                char xchr;
                int x;
                // 1040 groups need 3117 characters of file text after the 000 prefix. A shorter
                // file makes Substring throw partway through, and the catch returns the characters
                // already collected.
                for (int i = 0; i < 1040; i++)
                {
                    x = i * 3;
                    // Example: the digits 0, 6 and 5 give the triple 065, which parses to 65 and
                    // becomes the character A. A non-digit makes int.Parse throw, which the catch
                    // absorbs.
                    triple = settings.Substring(x, 1) + settings.Substring(x + 1, 1) + settings.Substring(x + 2, 1);
                    x = int.Parse(triple);
                    xchr = (char)(x);
                    // Types 1 and 2 are one-character flags: the result is 1 when group 7, or
                    // group 34, holds the character 1, and otherwise empty. Type 1 keeps looping
                    // after the match, while type 2 returns at once.
                    if (i == 7)
                    {
                        if (typ == 1 && xchr.Equals('1'))
                        {
                            retstr = "1";
                        }

                    }
                    if (i == 34)
                    {
                        if (typ == 2 && xchr.Equals('1'))
                        {
                            retstr = "1";
                            return retstr;
                        }

                    }
                    // Type 3, the alternate server name, is built from these twenty groups in
                    // order. The first group holding character 255 ends it, so a field can be
                    // shorter than its list.
                    if (i == 67 || i == 97 || i == 107 || i == 137 || i == 147 || i == 177 || i == 187 || i == 217 || i == 227 || i == 257 || i == 267 || i == 297 || i == 307 || i == 337 || i == 347 || i == 377 || i == 387 || i == 417 || i == 427 || i == 457)
                    {
                        if (typ == 3)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    // Type 4, the data folder checked by the constructor, uses forty groups spaced
                    // ten apart, so it holds at most forty characters.
                    if (i == 45 || i == 55 || i == 65 || i == 75 || i == 85 || i == 95 || i == 105 || i == 115 || i == 125 || i == 135 || i == 145 || i == 155 || i == 165 || i == 175 || i == 185 || i == 195 || i == 205 || i == 215 || i == 225 || i == 235 || i == 245 || i == 255 || i == 265 || i == 275 || i == 285 || i == 295 || i == 305 || i == 315 || i == 325 || i == 335 || i == 345 || i == 355 || i == 365 || i == 375 || i == 385 || i == 395 || i == 405 || i == 415 || i == 425 || i == 435)
                    {
                        if (typ == 4)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    // Type 5 follows the same scheme over its own forty positions.
                    if (i == 88 || i == 93 || i == 113 || i == 133 || i == 153 || i == 173 || i == 193 || i == 213 || i == 233 || i == 253 || i == 273 || i == 293 || i == 313 || i == 333 || i == 353 || i == 373 || i == 393 || i == 413 || i == 433 || i == 453 || i == 473 || i == 493 || i == 514 || i == 533 || i == 554 || i == 614 || i == 634 || i == 654 || i == 674 || i == 694 || i == 714 || i == 731 || i == 754 || i == 774 || i == 794 || i == 814 || i == 834 || i == 854 || i == 874 || i == 894)
                    {
                        if (typ == 5)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    // Type 6, the instance name used with the type 3 server, uses twenty groups
                    // spaced twenty apart.
                    if (i == 23 || i == 43 || i == 63 || i == 83 || i == 103 || i == 123 || i == 143 || i == 163 || i == 183 || i == 203 || i == 223 || i == 243 || i == 263 || i == 283 || i == 303 || i == 323 || i == 343 || i == 363 || i == 383 || i == 403)
                    {
                        if (typ == 6)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    // Type 7, the login name, has only ten positions, so a longer name cannot be
                    // stored.
                    if (i == 110 || i == 210 || i == 310 || i == 410 || i == 510 || i == 610 || i == 710 || i == 810 || i == 910 || i == 960)
                    {
                        if (typ == 7)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    // Type 8, the login password, uses twenty positions.
                    if (i == 128 || i == 168 || i == 208 || i == 248 || i == 288 || i == 328 || i == 368 || i == 408 || i == 448 || i == 504 || i == 544 || i == 584 || i == 624 || i == 664 || i == 704 || i == 744 || i == 784 || i == 824 || i == 864 || i == 904)
                    {
                        if (typ == 8)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    // Type 9, the default server name, uses twenty positions.
                    if (i == 157 || i == 197 || i == 237 || i == 277 || i == 317 || i == 357 || i == 397 || i == 437 || i == 477 || i == 490 || i == 512 || i == 530 || i == 552 || i == 570 || i == 592 || i == 632 || i == 672 || i == 712 || i == 752 || i == 792)
                    {
                        if (typ == 9)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    // Type 10, the default instance name, uses twenty positions.
                    if (i == 190 || i == 230 || i == 270 || i == 350 || i == 390 || i == 430 || i == 470 || i == 550 || i == 572 || i == 574 || i == 590 || i == 612 || i == 630 || i == 652 || i == 670 || i == 692 || i == 732 || i == 750 || i == 772 || i == 790)
                    {
                        if (typ == 10)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    if (i == 221 || i == 261 || i == 301 || i == 341 || i == 381 || i == 421 || i == 461 || i == 501 || i == 541 || i == 581)
                    {
                        if (typ == 11)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    if (i == 259 || i == 299 || i == 339 || i == 379 || i == 419 || i == 459 || i == 499 || i == 539 || i == 579 || i == 619 || i == 660 || i == 700 || i == 740 || i == 780 || i == 820 || i == 860 || i == 900 || i == 950 || i == 964 || i == 1004)
                    {
                        if (typ == 12)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    if (i == 9 || i == 27 || i == 38 || i == 49 || i == 59 || i == 69 || i == 79 || i == 101 || i == 119 || i == 139)
                    {
                        if (typ == 13)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    if (i == 29 || i == 51 || i == 71 || i == 81 || i == 149 || i == 159 || i == 170 || i == 181 || i == 199 || i == 219)
                    {
                        if (typ == 14)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    if (i == 5 || i == 21 || i == 40 || i == 53 || i == 61 || i == 73 || i == 151 || i == 239 || i == 250 || i == 279)
                    {
                        if (typ == 15)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                    }
                    // Type 16 uses these ten groups.
                    if (i == 481 || i == 521 || i == 561 || i == 601 || i == 641 || i == 681 || i == 721 || i == 761 || i == 801 || i == 841)
                    {
                        if (typ == 16)
                        {
                            if (!xchr.Equals('ÿ'))
                                retstr = retstr + xchr.ToString();
                            else
                                return retstr;
                        }
                        if (i == 516 || i == 556 || i == 596 || i == 636 || i == 676 || i == 716 || i == 756 || i == 796 || i == 836 || i == 876)
                        {
                            if (typ == 17)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 11 || i == 31 || i == 290 || i == 330 || i == 370 || i == 439 || i == 450 || i == 475 || i == 495 || i == 535)
                        {
                            if (typ == 18)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 18 || i == 141 || i == 179 || i == 319 || i == 359 || i == 399 || i == 423 || i == 446 || i == 463 || i == 479)
                        {
                            if (typ == 19)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 483 || i == 523 || i == 563 || i == 603 || i == 643 || i == 683 || i == 723 || i == 763 || i == 803 || i == 843)
                        {
                            if (typ == 20)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 485 || i == 525 || i == 565 || i == 605 || i == 645 || i == 685 || i == 725 || i == 765 || i == 805 || i == 845)
                        {
                            if (typ == 21)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 497 || i == 537 || i == 577 || i == 617 || i == 657 || i == 697 || i == 737 || i == 777 || i == 817 || i == 857)
                        {
                            if (typ == 22)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 528 || i == 568 || i == 608 || i == 648 || i == 688 || i == 728 || i == 768 || i == 808 || i == 848 || i == 888)
                        {
                            if (typ == 23)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 503 || i == 543 || i == 583 || i == 623 || i == 663 || i == 703 || i == 743 || i == 783 || i == 823 || i == 863)
                        {
                            if (typ == 24)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 505 || i == 545 || i == 585 || i == 625 || i == 665 || i == 705 || i == 745 || i == 785 || i == 825 || i == 865)
                        {
                            if (typ == 25)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 507 || i == 547 || i == 587 || i == 627 || i == 667 || i == 707 || i == 747 || i == 787 || i == 827 || i == 867)
                        {
                            if (typ == 26)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 518 || i == 558 || i == 598 || i == 638 || i == 678 || i == 718 || i == 758 || i == 798 || i == 838 || i == 878)
                        {
                            if (typ == 27)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 659 || i == 699 || i == 739 || i == 779 || i == 819 || i == 859 || i == 899 || i == 912 || i == 921 || i == 928)
                        {
                            if (typ == 28)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 621 || i == 661 || i == 701 || i == 741 || i == 781 || i == 821 || i == 861 || i == 901 || i == 914 || i == 923)
                        {
                            if (typ == 29)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 650 || i == 690 || i == 730 || i == 770 || i == 812 || i == 852 || i == 869 || i == 881 || i == 897 || i == 916)
                        {
                            if (typ == 30)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 487 || i == 527 || i == 567 || i == 607 || i == 647 || i == 687 || i == 727 || i == 767 || i == 807 || i == 847)
                        {
                            if (typ == 31)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 509 || i == 549 || i == 589 || i == 629 || i == 669 || i == 709 || i == 749 || i == 789 || i == 829 || i == 871)
                        {
                            if (typ == 32)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 576 || i == 616 || i == 656 || i == 696 || i == 736 || i == 776 || i == 816 || i == 856 || i == 896 || i == 918)
                        {
                            if (typ == 33)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 3 || i == 25 || i == 36 || i == 47 || i == 57 || i == 77 || i == 90 || i == 99 || i == 117 || i == 130)
                        {
                            if (typ == 34)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 1 || i == 41 || i == 121 || i == 161 || i == 201 || i == 241 || i == 281 || i == 321 || i == 361 || i == 401)
                        {
                            if (typ == 35)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 13 || i == 87 || i == 127 || i == 167 || i == 207 || i == 247 || i == 287 || i == 327 || i == 367 || i == 407)
                        {
                            if (typ == 36)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 15 || i == 92 || i == 132 || i == 172 || i == 212 || i == 252 || i == 292 || i == 332 || i == 372 || i == 412)
                        {
                            if (typ == 37)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 520 || i == 560 || i == 600 || i == 640 || i == 680 || i == 720 || i == 760 || i == 800 || i == 840 || i == 880)
                        {
                            if (typ == 38)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 492 || i == 532 || i == 594 || i == 831 || i == 850 || i == 883 || i == 892 || i == 903 || i == 920 || i == 930)
                        {
                            if (typ == 39)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 109 || i == 189 || i == 229 || i == 269 || i == 309 || i == 349 || i == 389 || i == 429 || i == 441 || i == 452)
                        {
                            if (typ == 40)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 885 || i == 905 || i == 925 || i == 932 || i == 943 || i == 954 || i == 961 || i == 974 || i == 987 || i == 1000)
                        {
                            if (typ == 41)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 887 || i == 907 || i == 927 || i == 941 || i == 952 || i == 963 || i == 976 || i == 989 || i == 994 || i == 999)
                        {
                            if (typ == 42)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 890 || i == 934 || i == 945 || i == 956 || i == 965 || i == 972 || i == 978 || i == 985 || i == 992 || i == 997)
                        {
                            if (typ == 43)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 17 || i == 20 || i == 33 || i == 112 || i == 192 || i == 232 || i == 272 || i == 312 || i == 352 || i == 392 || i == 432 || i == 443 || i == 455 || i == 465 || i == 472 || i == 936 || i == 947 || i == 958 || i == 967 || i == 996)
                        {
                            if (typ == 44)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                        if (i == 445 || i == 467 || i == 469 || i == 833 || i == 842 || i == 873 || i == 909 || i == 937 || i == 940 || i == 948 || i == 951 || i == 969 || i == 971 || i == 979 || i == 981 || i == 982 || i == 984 || i == 991 || i == 1001 || i == 1003 || i == 1005 || i == 1007 || i == 1009 || i == 1011 || i == 1013 || i == 1015 || i == 1017 || i == 1019 || i == 1021 || i == 1023 || i == 1025 || i == 1027 || i == 1029 || i == 1031 || i == 1033 || i == 1035 || i == 1037 || i == 1039)
                        {
                            if (typ == 45)
                            {
                                if (!xchr.Equals('ÿ'))
                                    retstr = retstr + xchr.ToString();
                                else
                                    return retstr;
                            }
                        }
                    }
                }
            }
            catch { }

            // Reached after a full pass or after any exception. For a field with no 255
            // terminator, this is every character gathered from its list.
            return retstr;
        }

        /// <summary>
        /// Call-back request for subscribers, passing three checks in turn: database reachable,
        /// serial found, subscription current. Each failed check shows its own message and stops.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // constr is empty only when the constructor failed early. A filled but unusable constr
            // passes this check and fails inside getconfserial instead.
            if (constr.Length < 1)
                MessageBox.Show(@"امکان ارتباط با بانک اطلاعاتی نرم افزار فراهم نیست/حتما این برنامه را در فولدر اصلی نرم افزار نمونه قرار داده و از آنجا اجرا نمایید ");
            else
            {
                string confser = getconfserial();
                // getconfserial reports failure only through length, so any value other than eight
                // characters is treated as an unknown serial.
                if (!(confser.Length == 8))
                {
                    MessageBox.Show(@"سریال نرم افزار شناخته نشد/حتما این برنامه را در فولدر اصلی نرم افزار نمونه قرار داده و از آنجا اجرا نمایید ");
                }
                else
                {
                    string r =getfromhttp("checktala?str=SERVICE_PASSWORD_2;" + confser);
                    // Replies shorter than ten characters, including the empty string getfromhttp
                    // returns on failure, count as no connection. A reply of exactly ten
                    // characters is read as a yyyy/mm/dd end date. With the slashes removed it
                    // becomes an eight-digit number, compared with the first ten characters of
                    // getshamsidate(0, 0, 0) treated the same way. An earlier date blocks the
                    // request, while a longer reply or a date of today or later goes on.
                    if (r.Length < 10)
                    {
                        MessageBox.Show(@"ارتباط با کلوپ نمونه برقرار نشد/با تماس هوشمند با تیم نمونه تماس بگیرید");
                    }
                    // subscription end date earlier than today
                    else if (r.Length == 10 && int.Parse(r.Replace(@"/", "")) < int.Parse(getshamsidate(0, 0, 0).Substring(0, 10).Replace("/", "")))
                    {
                        MessageBox.Show(@"این امکان مختص دارندگان اشتراک طلایی است ، لطفا با استفاده از تماس هوشمند با تیم نمونه تماس بگیرید و یا با استفاده از سیستم تیکتنیگ سپاس نمونه پیغام خود را ارسال نمایید");
                    }
                    else
                    {
                        // The caution is shown each time before the request is sent.
                        MessageBox.Show(@"لطفا از این امکان فقط وقتی استفاده نمایید که دارای مشکل اضطراری هستید و امکان تماس با تیم پشتیبانی فراهم نبوده است. با تشکر");
                        // NewMessage: is tested before Message: because every reply containing
                        // NewMessage: also contains Message:. *1, which means the request was
                        // already registered, is tested before the plain Message: form.
                        r = getfromhttp("getmisscall?str=SERVICE_PASSWORD_3;" + confser + ";and;");
                        if ( r.Contains("NewMessage:"))
                        {
                            MessageBox.Show( r.Replace("NewMessage:", ""));
                        }
                        else  if (r.Contains(@"*1"))
                        {
                            MessageBox.Show(@"درخواست شما قبلا ثبت شده است");
                        }
                        else if (r.Contains(@"Message:"))
                        {
                            MessageBox.Show(r.Replace("Message:", ""));
                        }
                        else
                            MessageBox.Show(@"در انجام عملیات مشکلی وجود دارد ( مرحله دوم ) .مجددا تلاش نمایید. باتشکر");
                    }

                }
            }

        }

        /// <summary>
        /// Sends a GET to the serviceaddress app setting with req appended directly, so req carries
        /// its own path and query text. Building the request happens before the try, so a missing
        /// or malformed address throws to the caller. For a response whose status description is
        /// OK, it returns extractwebresult's text. On any other status or exception, including one
        /// raised in extractwebresult, it shows a generic error and returns an empty string.
        /// </summary>
        private string getfromhttp(string req)
        {
            string result = "";
            System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest)WebRequest.Create(
                 System.Configuration.ConfigurationManager.AppSettings["serviceaddress"] + req);

            webRequest.Method = "get";
            webRequest.KeepAlive = true;

            webRequest.ContentType = "appication/json";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            try
            {
                string data = "";
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                // The check compares the status description text, not the numeric status code.
                if (response.StatusDescription == "OK")
                {
                    using (StreamReader myStreamReader = new StreamReader(response.GetResponseStream()))
                    {
                        data = myStreamReader.ReadToEnd();
                    }
                    result = extractwebresult(data);
                    
                }
                else MessageBox.Show("در انجام عملیات مشکلی وجود دارد .مجددا تلاش نمایید. باتشکر");
            }
            catch
            {
                MessageBox.Show("در انجام عملیات مشکلی وجود دارد .مجددا تلاش نمایید. باتشکر");
            }
            return result;

        }

        /// <summary>
        /// Returns a Persian calendar date as yyyy/mm/dd followed by a time, with month and day
        /// padded to two digits. Only one adjustment applies, chosen in order. A negative dr moves
        /// back by that many days. Otherwise a positive mh moves forward mh months. Otherwise a dy
        /// of zero or more moves back dy days. A dy of -1 skips the day shift, and whenever dy is
        /// -1 the current HH:mm replaces 00:00. Example: getshamsidate(0, 0, 0) takes the dy branch
        /// with zero days and returns today at 00:00.
        /// </summary>
        public static string getshamsidate(int dr, int dy, int mh)
        {
            PersianCalendar pc = new PersianCalendar();
            string y;

            string m;

            string d;

            string ss = "";
            // Year
            y = (pc.GetYear(DateTime.Now)).ToString();

            // Month
            m = pc.GetMonth(DateTime.Now).ToString();

            // Day
            d = pc.GetDayOfMonth(DateTime.Now).ToString();

            if (dr < 0)
            {
                // Example: on day 3 with dr of -5, d becomes -2. The month drops by one, and d
                // becomes the previous month's length plus -2, so 28 after a 30-day month.
                d = (short.Parse(d) + dr).ToString();
                if (short.Parse(d) <= 0)
                {
                    m = (short.Parse(m) - 1).ToString();

                    d = (pc.GetDaysInMonth(pc.GetYear(pc.AddMonths(DateTime.Now, -1)), pc.GetMonth(pc.AddMonths(DateTime.Now, -1))) + short.Parse(d)).ToString();
                }
                // Stepping back from month 1 gives month 0, which wraps to month 12 of the
                // previous year.
                if (short.Parse(m) < 1)
                {
                    y = (short.Parse(y) - 1).ToString();
                    m = "12";
                }
            }
            else
                if (mh > 0)
            {
                // The month wraps past 12 once into the next year; example: month 11 plus 3 gives
                // 14, which becomes month 2 of the next year. The day is left as it is.
                int mhh = short.Parse(m);
                mhh += mh;
                int mhy = short.Parse(y);
                if (mhh > 12)
                {
                    mhh -= 12;
                    mhy += 1;
                }
                m = mhh.ToString();
                y = mhy.ToString();
            }
            else
                if (dy >= 0)
            {
                // Same stepping back as the dr branch, but dy is subtracted rather than added, so
                // a positive dy moves into the past.
                d = (short.Parse(d) - dy).ToString();
                if (short.Parse(d) <= 0)
                {
                    m = (short.Parse(m) - 1).ToString();

                    d = (pc.GetDaysInMonth(pc.GetYear(pc.AddMonths(DateTime.Now, -1)), pc.GetMonth(pc.AddMonths(DateTime.Now, -1))) + short.Parse(d)).ToString();
                }
                if (short.Parse(m) < 1)
                {
                    y = (short.Parse(y) - 1).ToString();
                    m = "12";
                }
            }
            // Padding keeps the date part ten characters long for four-digit years, which
            // button2_Click relies on when it takes the first ten characters.
            if (d.Length == 1)
            {
                d = d.Insert(0, "0");
            }
            if (m.Length == 1)
            {
                m = m.Insert(0, "0");
            }

            if (dy == -1)
            { ss = y + "/" + m + "/" + d + " " + DateTime.Now.ToString("HH:mm"); }
            else
            { ss = y + "/" + m + "/" + d + " " + "00:00"; }
            return ss;
        }

        /// <summary>
        /// True when the system reports a network and at least one adapter is up, is not a tunnel
        /// or loopback, and has both received and sent IPv4 bytes. It shows only local traffic, not
        /// that the service address can be reached.
        /// </summary>
        public static bool IsAvailableNetworkActive()
        {
            // only recognizes changes related to Internet adapters
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                // however, this will include all adapters
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                return
                    interfaces.Where(
                        face => face.OperationalStatus == OperationalStatus.Up && face.NetworkInterfaceType != NetworkInterfaceType.Tunnel && face.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                              .Select(face => face.GetIPv4Statistics())
                              .Any(statistics => statistics.BytesReceived > 0L &&      statistics.BytesSent > 0L);
            }
            // No network is reported by the system at all.
            return false;
        }
    }
}
