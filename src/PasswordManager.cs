/*
 * Stores per-application passwords under the current user's Software registry tree for one product
 * and encrypts them with a master key held in memory. The constructor runs initMK. With no HaveMK
 * value, initMK runs the first-run upgrade; otherwise it reads HaveMK to decide between prompting
 * for the user's own key and using the built-in standard key. The resulting masterKey field is the
 * state every later call relies on: getPassword and setPassword read and write each app's Password
 * value encrypted with it. verifyMasterKey checks a candidate key by decrypting the product's
 * RandText value and comparing it with a known constant. changeMK re-encrypts every app's Password
 * under a new key through setAllPasswordsWithNewKey, and an in-memory cache keeps plaintext
 * passwords so repeated lookups skip the registry and dialogs.
 */
namespace QBWebConnector
{
    using System;
    using System.Collections.Specialized;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Encryption;    

    /// <summary>
    /// Registry layout used throughout: Software\&lt;vendor key&gt;\&lt;myProductName&gt; holds
    /// HaveMK and RandText, and each of its subkeys except ones named SCHEDULER or VERSION (any
    /// case) is an application key holding Password and saveThisPassword.
    /// </summary>
    public class PasswordManager
    {
        /// <summary>
        /// Scratch fields for the cipher: every encrypt and decrypt method assigns both again
        /// before use, so no call depends on values left by the previous one.
        /// </summary>
        private byte[] key = null;
        private byte[] IV = null;
        /// <summary>
        /// Null means no usable key (dialog cancelled or verification failed), stdMK means the user
        /// declined a key of their own, and any other value is a user-entered key padded to at
        /// least 8 characters.
        /// </summary>
        public String masterKey = null;
        /// <summary>
        /// Eight characters long, the same length padThisKey pads user keys to, so it takes the
        /// same key path as a padded user key.
        /// </summary>
        private const string stdMK = "*yU5uFF*";
        private string myProductName = null;
        private string myProductVersion = null;
        /// <summary>
        /// Known plaintext: it is stored encrypted under the current key as RandText, and a
        /// candidate key is accepted when decrypting RandText gives this text back.
        /// </summary>
        private const string randText = "ElahibhoroshaAllarnamecholilam";
        /// <summary>
        /// Plaintext passwords keyed by app name, kept only for the life of this object; 100 is an
        /// initial capacity, not a limit.
        /// </summary>
        private NameValueCollection passwordCache;

        /// <summary>
        /// The product name and version must be set before initMK because every registry path and
        /// dialog title uses them; initMK may show modal dialogs, so construction blocks until the
        /// user answers.
        /// </summary>
        public PasswordManager(string productName, string productVersion)
        {
            myProductName = productName;
            myProductVersion = productVersion;
            initMK();
            passwordCache = new NameValueCollection(100);    
        }
        

        /// <summary>
        /// Tests only whether a value named exactly HaveMK (case-sensitive) exists, not what it
        /// holds; its absence is what marks a first run. The vendor and product keys must already
        /// exist, since each OpenSubKey result is used without a null check.
        /// </summary>
        private bool DoesHaveMKExist()
        {
            bool HaveMK = false;
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software",true);
            RegistryKey intuit = software.OpenSubKey("Intuit",true);
            RegistryKey product = intuit.OpenSubKey(myProductName,true);
            String[] value_names = product.GetValueNames();
            foreach (String value_name in value_names)
            {
                if (value_name.Equals("HaveMK"))
                {
                    HaveMK = true;
                    break;
                }
            }

            product.Close();
            intuit.Close();
            software.Close();
            Logger.getLogger().log("DoesHaveMKExist()", "Does HaveMK exist in registry? = " + HaveMK.ToString());
            return HaveMK;
        }

        /// <summary>
        /// The value is written by setHaveMK as the text form of a Boolean, which Convert.ToBoolean
        /// parses back; a missing value comes back as null and converts to false.
        /// </summary>
        private Boolean getHaveMK()
        {
            bool HaveMK = false;
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software",true);
            RegistryKey intuit = software.OpenSubKey("Intuit",true);
            RegistryKey product = intuit.OpenSubKey(myProductName,true);
            HaveMK = Convert.ToBoolean(product.GetValue("HaveMK"));
            Logger.getLogger().log("getHaveMK()", "HaveMK = " + HaveMK.ToString());
            product.Close();
            intuit.Close();
            software.Close();

            return HaveMK;
        }

        /// <summary>
        /// RegistryKey.SetValue stores a Boolean as its string form ("True" or "False"), which is
        /// what getHaveMK parses.
        /// </summary>
        private void setHaveMK(Boolean haveMK)
        {
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software",true);
            RegistryKey intuit = software.OpenSubKey("Intuit",true);
            RegistryKey product = intuit.OpenSubKey(myProductName,true);
            product.SetValue("HaveMK", haveMK);
            Logger.getLogger().log("setHaveMK()", "HaveMK is now set to " + haveMK.ToString());
            product.Close();
            intuit.Close();
            software.Close();
        }

        /// <summary>
        /// Convert.ToString turns a missing RandText value into an empty string, which then fails
        /// verification in verifyMasterKey.
        /// </summary>
        private string getRandText()
        {
            string encryptedText = null;

            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey intuit = software.OpenSubKey("Intuit", true);
            RegistryKey product = intuit.OpenSubKey(myProductName, true);
            encryptedText = Convert.ToString(product.GetValue("RandText"));
            product.Close();
            intuit.Close();
            software.Close();

            return encryptedText;
        }

        /// <summary>
        /// Callers pass text already encrypted with the key that verifyMasterKey should later
        /// accept.
        /// </summary>
        private void setRandText(string encryptedText)
        {
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software",true);
            RegistryKey intuit = software.OpenSubKey("Intuit",true);
            RegistryKey product = intuit.OpenSubKey(myProductName,true);
            product.SetValue("RandText", encryptedText);
            Logger.getLogger().log("setRandText()", "RandText set to = " + encryptedText);
            product.Close();
            intuit.Close();
            software.Close();
        }

        /// <summary>
        /// First-run flow that moves stored passwords off the fixed key to either a user key or the
        /// standard key. Trace: Yes, then cancel in the key dialog, then No to "Are you sure" loops
        /// back to the first question; Yes to "Are you sure" settles on stdMK with HaveMK false.
        /// </summary>
        private void upgradeToMK()
        {

            Logger.getLogger().log("upgradeToMK()", "upgradeToMK -- Started.");

            String header = "Intuit recommends that you provide a master key" + "\r\n" +
                            "to protect all your stored passwords.\r\n\r\n"+
                            "Select \"Yes\" to set a master key now.\r\n"+
                            "Select \"No\" if you do not want to set a master key.\r\n\r\n"+
                            "(If you select no, anyone with access to this system could " + "\r\n"+
                            "obtain access to passwords stored by the Web Connector. " + "\r\n" + 
                            "You can change your own master key at any time using File>Change master key.)" + "\r\n\r\n"+
                            "Do you want to set a master key now?";
            // The loop ends only when masterKey has been settled, either to a user-entered key or
            // to stdMK.
            bool ask = true;
            while (ask == true)
            {
                Logger.getLogger().log("upgradeToMK()", "Asking user if he wants to provide a master key now (Yes/No)?");
                DialogResult dr = MessageBox.Show(header, "Loading QBWebConnector " + myProductVersion, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes){ 
                    // No verification here, because RandText does not yet hold anything encrypted
                    // with the new key.
                    if(getMKFromUser(false))
                    {
                        Logger.getLogger().log("upgradeToMK()", "User has just set his own master key.");
                        //masterKey will not be null since user has entered his own key.
                        setHaveMK(true);
                        ask = false;
                    }
                    else{ 
                        //User has cancelled out of the window, masterKey will be null
                        //Request the user to hand-over his own master key.
                        Logger.getLogger().log("upgradeToMK()", "User cancelled from master key input window. The value of masterKey is null. Keep asking user for master key.");
                        // Answering Yes here confirms declining a personal key; No leaves ask true
                        // and shows the first question again.
                        dr = MessageBox.Show("Are you sure you do not want to set a master key?", "Loading QBWebConnector " + myProductVersion, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (dr == DialogResult.Yes)
                        {
                            //Using standard master key. The user does not want to give his own master key.
                            Logger.getLogger().log("upgradeToMK()", "User does not want their own master key after all, using standard master key");
                            ask = false;
                            masterKey = stdMK;
                            setHaveMK(false);
                        }
                        else
                        {
                            ask = true;
                        }
                    }
                }
                else
                {                    
                    Logger.getLogger().log("upgradeToMK()", "User chose NO. User chose not to set his master key. Using standard master key");
                    // Choosing No at the first question skips the key dialog entirely and records
                    // HaveMK as false, so later starts use stdMK without prompting.
                    masterKey = stdMK;
                    setHaveMK(false);
                    ask = false;
                }
            }
            // Re-encrypts every non-empty Password from the fixed key "password" to the chosen key
            // and also writes RandText under that key, so the next start can verify it.
            setAllPasswordsWithNewKey("password", masterKey);
            Logger.getLogger().log("upgradeToMK()", "Re-encrypted all passwords from fixed key to standard key");
            // Under the standard key every app is marked to keep its saved password, since no
            // prompt will protect them.
            if (masterKey == stdMK)
            {
                setAllWSWithSaveThisPassword();
                Logger.getLogger().log("upgradeToMK()", "Used standard master key to encrypt all stored passwords, therefore storing saveThisPassword as True.");
            }
            Logger.getLogger().log("upgradeToMK()", "Upgrade to master key implementation completed.");
            Logger.getLogger().log("upgradeToMK()", "UpgradePath -- Ended.");
        }

        /// <summary>
        /// Marks each application key to keep its password by writing the string "True", which
        /// getSaveThisPassword reads back as true through Convert.ToBoolean.
        /// </summary>
        private void setAllWSWithSaveThisPassword()
        {
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true);
            // CreateSubKey opens the vendor key or creates it if missing; the product key itself
            // must already exist for the next open to succeed.
            software.CreateSubKey("Intuit").Close();
            software.Close();
            RegistryKey rKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey Intuit = rKey.OpenSubKey("Intuit", true);
            RegistryKey ConnectedApp = Intuit.OpenSubKey(myProductName, true);
            String[] appNames = ConnectedApp.GetSubKeyNames();
            RegistryKey appKey = null;
            for (int i = 0; i < appNames.Length; i++)
            {
                // ToUpper makes the skip case-insensitive, so "Scheduler" and "version" are
                // skipped too.
                if (!appNames[i].ToUpper().Equals("SCHEDULER") &&
                    !appNames[i].ToUpper().Equals("VERSION"))
                {
                    // One handle variable is reused, so the previous app key is closed before the
                    // next is opened and the last one after the loop.
                    if (appKey != null)
                        appKey.Close();
                    appKey = ConnectedApp.OpenSubKey(appNames[i], true);
                    appKey.SetValue("saveThisPassword", "True");
                }
            }

            if (appKey != null)
                appKey.Close();

            ConnectedApp.Close();
            Intuit.Close();
            rKey.Close();
        }

        /// <summary>
        /// Returns false if any non-empty Password fails to decrypt under oldMKey; that entry keeps
        /// its old ciphertext while the others are rewritten. Example: app A decrypts and is
        /// re-encrypted with newMKey, app B yields "" and stays as it was, and the result is false.
        /// </summary>
        private bool setAllPasswordsWithNewKey(string oldMKey, string newMKey)
        {
            string encryptedPassword = null;
            string password = null;

            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true);
            software.CreateSubKey("Intuit").Close();
            software.Close();
            RegistryKey rKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey Intuit = rKey.OpenSubKey("Intuit", true);
            RegistryKey ConnectedApp = Intuit.OpenSubKey(myProductName, true);
            String[] apps = ConnectedApp.GetSubKeyNames();
            RegistryKey onePath = null;
            bool success = true;
            for (int i = 0; i < apps.Length; i++)
            {
                if (!apps[i].ToUpper().Equals("SCHEDULER") &&
                    !apps[i].ToUpper().Equals("VERSION"))
                {
                    if (onePath != null)
                        onePath.Close();
                    onePath = ConnectedApp.OpenSubKey(apps[i], true);
                    String[] value_names = onePath.GetValueNames();
                    foreach (String value_name in value_names)
                    {
                        // Only non-empty Password values are re-encrypted, so entries blanked by
                        // clearAllStoredPasswords are skipped.
                        if ((value_name.ToUpper().Trim().Equals("PASSWORD")) &&
                            onePath.GetValue("Password").ToString().Length>0)
                        {
                            encryptedPassword = Convert.ToString(onePath.GetValue("Password"));
                            password = decryptWithKey(encryptedPassword, oldMKey);
                            // decryptWithKey turns every failure (wrong key, bad base64, bad
                            // padding) into an empty string, so "" is the signal that oldMKey does
                            // not fit.
                            if (password.Equals(""))
                            {
                                Logger.getLogger().log("setAllPasswordsWithNewKey()", "for app '" +apps[i]+ "' password decrypted with oldMKey is empty");
                                success = false;
                                // The logger closed its own handles on these keys, which under Mono's
                                // registry ends ConnectedApp too: reopen it.
                                ConnectedApp.Close();
                                ConnectedApp = Registry.CurrentUser.OpenSubKey("Software\\Intuit\\" + myProductName, true);
                            }
                            else
                            {
                                // The password is overwritten in place, so after this point the
                                // entry can only be read with newMKey.
                                encryptedPassword = encryptWithKey(password, newMKey);
                                onePath.SetValue("Password", encryptedPassword);
                            }
                        }
                    }
                }
            }

            if (onePath != null)
                onePath.Close();

            ConnectedApp.Close();
            Intuit.Close();
            rKey.Close();
            // RandText is rewritten under newMKey even when success is false, so afterwards
            // verifyMasterKey accepts newMKey.
            setRandText(encryptWithKey(randText, newMKey));
            return success;
        }
       
        /// <summary>
        /// Appends '*' until the key is 8 characters long; longer keys come back unchanged because
        /// padLen is zero or negative and the loop does not run. Example: "abc" gives padLen 5 and
        /// returns "abc*****".
        /// </summary>
        private string padThisKey(string mKey)
        {
            int mKeyLen = mKey.Length;
            int padLen = 8 - mKeyLen ;
            for (int i = 1; i <= padLen; i++)
                mKey = mKey + "*";
            return mKey;
        }

        /// <summary>
        /// Returns true only when the user answers Yes; any other answer means giving up without a
        /// valid key.
        /// </summary>
        private bool shouldRetry()
        {
            String header = "The master key you entered is invalid." + "\r\n\r\n"+
                            "Without a valid master key, the QuickBooks Web Connector "+
                            "will be unable to store your passwords. Do you want to try "+
                            "again?"+"\r\n\r\n"+
                            "Click Yes to retry.\r\n"+
                            "Click No to continue loading QuickBooks Web Connector "+
                            "but stored passwords will be unavailable.";

            Logger.getLogger().log("shouldRetry()", "Asking user if he wants to retry MK(Yes/No)? [No will continue loading QBWebConnector but passwords will need to be reset.");
            DialogResult dr = MessageBox.Show(header, "Loading QBWebConnector " + QBWebConnector.productVersion, MessageBoxButtons.YesNo, MessageBoxIcon.Stop);
            if (dr.Equals(DialogResult.Yes))
            {
                Logger.getLogger().log("initMK()", "User chose YES. Will ask for master key again.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decrypts RandText with the key in memory, or with stdMK when masterKey is null, and
        /// accepts only an exact match with randText. A wrong key or a missing RandText makes
        /// decryptWithKey return "" or some other text, so the result is false.
        /// </summary>
        private bool verifyMasterKey()
        {
            bool verified = false;
            string encryptedText = getRandText();
            Logger.getLogger().log("verifyMasterKey()", "Random text captured from registry = " + encryptedText);
            if (masterKey == null)
                encryptedText = decryptWithKey(encryptedText, stdMK);
            else
                encryptedText = decryptWithKey(encryptedText, masterKey);
            if (encryptedText.Equals(randText))
                verified = true;
            Logger.getLogger().log("verifyMasterKey()", "Master key verifification:" + verified.ToString());
            return verified;
        }

        /// <summary>
        /// Shows the key dialog and on OK stores the padded key in masterKey before any check, so
        /// callers that need the previous key save it first. Returns true for an accepted key; on
        /// cancel, or after a failed check the user declines to retry, masterKey is set to null and
        /// the result is false.
        /// </summary>
        private bool getMKFromUser(bool verify)
        {
            //This dialog takes care of user's input for master key and cancellation.
            QWCMasterKey fmMasterKey = new QWCMasterKey();
            DialogResult result = fmMasterKey.ShowDialog();
            // A cancelled dialog and an OK with no key are handled the same way.
            if (result == DialogResult.OK && fmMasterKey.getMasterKey() != null)
            {
                //If the MK entered is smaller than 8 chars, then pad it and use it.
                masterKey = padThisKey(fmMasterKey.getMasterKey());
                fmMasterKey.Dispose();

                if (verify)
                {
                    // This verify part is called only when we have already set one MK (upgradeToMK())
                    // all we are doing here is asking for a master key, if its not correct, they 
                    // can retry if they want.
                    while (!verifyMasterKey() && shouldRetry())
                    {
                        Logger.getLogger().log("getMKFromUser()", "Master key is invalid, retrying.");
                        // The loop body returns at once, so each retry is a fresh recursive call
                        // that shows the dialog again, and its result becomes this call's result.
                        return getMKFromUser(verify);
                    }
                    // Reached when the first check passed or the user declined to retry; the key
                    // is checked a second time to tell the two cases apart.
                    if (!verifyMasterKey())
                    {
                        //No valid key: cancel out and set MK to null
                        masterKey = null;
                        return false;
                    }
                    else
                        return true;

                }else
                    return true;
            }

            //No valid key: cancel out and set MK to null
            fmMasterKey.Dispose();
            // The dialog is disposed on this path as well as after a successful read above.
            Logger.getLogger().log("initMK()", "User cancelled from master key input window.");
            masterKey = null;
            return false;
        }

        /// <summary>
        /// Picks one of three start states: no HaveMK value runs the first-run upgrade; HaveMK true
        /// prompts for the key and verifies it; HaveMK false uses stdMK silently. If the prompt
        /// fails, masterKey stays null, so getPassword skips the registry and setPassword does not
        /// save.
        /// </summary>
        private void initMK()
        {
            if( ! DoesHaveMKExist() )
            {
                //First time using SC, we have fix key "password"
                upgradeToMK();
                return;
            }

            Logger.getLogger().log("initMK()", "********************* InitMK -- Started. *********************");

            /* You only want it to ask if you already have one */
            if (getHaveMK())
            {
                Logger.getLogger().log("initMK()", "Master key is available.  Ask user for it");
                getMKFromUser(true);
            }
            else
            {
                masterKey = stdMK;
                Logger.getLogger().log("initMK()", "Master key set to standard MK");
            }
            Logger.getLogger().log("initMK()", "********************* InitMK -- Ended. *********************");
        }

        /// <summary>
        /// Base64 ciphertext is decoded and decrypted with the ASCII bytes of keyText. Because
        /// algorithm is fixed to Rijndael, the else branch runs and the IV is the 8-byte constant.
        /// The result is read as UTF-8 to match encryptWithKey. Any exception, including those
        /// thrown in the inner blocks, reaches the outer catch and comes back as "", so callers
        /// never see an exception from this method.
        /// </summary>
        public string decryptWithKey(string text, string keyText)
        {
            string decrypted = null;
            try
            {
                EncryptionAlgorithm algorithm = EncryptionAlgorithm.Rijndael;

                //Set key and init vector
                if ((algorithm == EncryptionAlgorithm.Rijndael256) ||
                    (algorithm == EncryptionAlgorithm.RijndaelManaged))
                {
                    try
                    {
                        key = System.Text.Encoding.ASCII.GetBytes(keyText);
                    }
                    catch (Exception e)
                    {
                        // This throw is still inside the outer try, so it is caught below and
                        // turned into an empty result.
                        throw new Exception("QBWC1029: Exception decrypting. ", e);
                    }
                    if (algorithm == EncryptionAlgorithm.RijndaelManaged)
                    {
                        //IV has to be 16 bytes for this algorithm
                        IV = System.Text.Encoding.ASCII.GetBytes("init vec is big.");
                    }
                    else
                    {
                        //IV has to be atleast 8 bytes for this algorithm
                        IV = System.Text.Encoding.ASCII.GetBytes("init vec");
                    }



                }
                else
                {

                    try
                    {
                        //Key has to be 8 bytes for this algorithm
                        key = System.Text.Encoding.ASCII.GetBytes(keyText);
                    }
                    catch (Exception e)
                    {
                        // Rethrown into the outer catch, which logs the error again and returns
                        // "".
                        Logger.getLogger().log("QBWC1029: Exception decrypting. " + e.Message);
                        throw e;
                    }

                    //IV has to be atleast 8 bytes for this algorithm
                    IV = System.Text.Encoding.ASCII.GetBytes("init vec");
                }

                //Instantiate decryptor using algorithm
                Decryptor decryptor = new Decryptor(algorithm);
                //Set IV
                decryptor.IV = IV;
                //Converting base64 string back to bytes
                byte[] cipherBytes = Convert.FromBase64String(text);
                //Decrypt using key - byte array encrypted returned
                byte[] decryptedBytes = decryptor.Decrypt(cipherBytes, key);
                //Convert to a string
                decrypted = System.Text.Encoding.UTF8.GetString(decryptedBytes);
                return decrypted;
            }
            catch (Exception e)
            {
                // An empty string is the only failure signal, so an empty plaintext and a failed
                // decryption look the same to callers.
                Logger.getLogger().log("QBWC1029: Exception decrypting. " + e.Message);
                return "";
            }
        }
        /// <summary>
        /// Fixed-key counterpart of decryptWithKey: it uses the key bytes of "password" and ASCII
        /// decoding, and unlike decryptWithKey it rethrows errors to the caller.
        /// </summary>
        public string decrypt(string text)
        {
            string decrypted = null;
            try
            {
                EncryptionAlgorithm algorithm = EncryptionAlgorithm.Rijndael;

                //Set key and init vector
                if ((algorithm == EncryptionAlgorithm.Rijndael256) ||
                    (algorithm == EncryptionAlgorithm.RijndaelManaged) )
                {
                    //Key has to be 16 bytes for this algorithm
                    key = System.Text.Encoding.ASCII.GetBytes("password12345678");
                    if (algorithm == EncryptionAlgorithm.RijndaelManaged)
                    {
                        //IV has to be 16 bytes for this algorithm
                        IV = System.Text.Encoding.ASCII.GetBytes("init vec is big.");
                    }
                    else {
                        //IV has to be atleast 8 bytes for this algorithm
                        IV = System.Text.Encoding.ASCII.GetBytes("init vec");
                    }
                    
                    
                    
                }
                else
                {

                    //Key has to be 8 bytes for this algorithm
                    key = System.Text.Encoding.ASCII.GetBytes("password");
                    //IV has to be atleast 8 bytes for this algorithm
                    IV = System.Text.Encoding.ASCII.GetBytes("init vec");
                }
                
                //Instantiate decryptor using algorithm
                Decryptor decryptor =  new Decryptor(algorithm);
                //Set IV
                decryptor.IV = IV;
                //Converting base64 string back to bytes
                byte[] cipherBytes = Convert.FromBase64String(text);
                //Decrypt using key - byte array encrypted returned
                byte[] decryptedBytes = decryptor.Decrypt(cipherBytes, key);
                //Convert to a string
                decrypted = System.Text.Encoding.ASCII.GetString(decryptedBytes);
                return decrypted;
            }
            catch (Exception e)
            {
                Logger.getLogger().log("QBWC1029: Exception decrypting. " + e.Message);
                throw e;
            }

        } //decrypt
        /// <summary>
        /// Encrypts the UTF-8 bytes of text with the ASCII bytes of keyText and returns base64 that
        /// decryptWithKey can read with the same key. Errors are logged and rethrown, so a failure
        /// here reaches callers such as setPassword and setAllPasswordsWithNewKey.
        /// </summary>
        private string encryptWithKey(string text, string keyText)
        {
            String encrypted;
            //Set the encryption algorithm
            EncryptionAlgorithm designatedAlgorithm = EncryptionAlgorithm.Rijndael;
            //Array to hold byte values being encrypted
            byte[] encryptedBytes = null;
            try
            {


                //Instantiate encryptor using algorithm
                Encryptor encryptor = new Encryptor(EncryptionAlgorithm.Rijndael);
                //Encode string to be encrypted to a byte array
                byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(text);

                //Set key and init vector
                if ((designatedAlgorithm == EncryptionAlgorithm.Rijndael256) ||
                    (designatedAlgorithm == EncryptionAlgorithm.RijndaelManaged))
                {
                    try
                    {
                        key = System.Text.Encoding.ASCII.GetBytes(keyText);
                    }
                    catch (Exception e)
                    {
                        Logger.getLogger().log("QBWC1028: Exception encrypting. " + e.Message);
                        throw e;
                    }
                    if (designatedAlgorithm == EncryptionAlgorithm.RijndaelManaged)
                    {
                        //IV has to be 16 bytes for this algorithm
                        IV = System.Text.Encoding.ASCII.GetBytes("init vec is big.");
                    }
                    else
                    {
                        //IV has to be atleast 8 bytes for this algorithm
                        IV = System.Text.Encoding.ASCII.GetBytes("init vec");
                    }



                }
                else
                {

                    try
                    {
                        //Key has to be 8 bytes for this algorithm
                        key = System.Text.Encoding.ASCII.GetBytes(keyText);
                    }
                    catch (Exception e)
                    {
                        Logger.getLogger().log("QBWC1028: Exception encrypting. " + e.Message);
                        throw e;
                    }

                    //IV has to be atleast 8 bytes for this algorithm
                    IV = System.Text.Encoding.ASCII.GetBytes("init vec");
                }
                //Set IV
                encryptor.IV = IV;
                //Encrypt using designatedAlgorithm
                encryptedBytes = encryptor.Encrypt(plainBytes, key);
                //Retrieve IV
                IV = encryptor.IV;
                key = encryptor.Key;
                //Convert the bytes to a base64 string
                encrypted = Convert.ToBase64String(encryptedBytes);
                return encrypted;
            }
            catch (Exception e)
            {
                Logger.getLogger().log("QBWC1028: Exception encrypting. " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Fixed-key counterpart of encryptWithKey, pairing with decrypt: it uses the key bytes of
        /// "password" and ASCII encoding, and wraps any error in a new exception carrying the
        /// QBWC1028 text.
        /// </summary>
        private string encrypt(string text)
        {
            String encrypted;
            //Set the encryption algorithm
            EncryptionAlgorithm designatedAlgorithm = EncryptionAlgorithm.Rijndael;
            //Array to hold byte values being encrypted
            byte[] encryptedBytes = null;
            try
            {

                //Instantiate encryptor using algorithm
                Encryptor encryptor = new Encryptor(EncryptionAlgorithm.Rijndael);
                //Encode string to be encrypted to a byte array 
                byte[] plainBytes = System.Text.Encoding.ASCII.GetBytes(text);

                //Set key and init vector
                if ((designatedAlgorithm == EncryptionAlgorithm.Rijndael256) ||
                    (designatedAlgorithm == EncryptionAlgorithm.RijndaelManaged))
                {
                    //Key has to be 16 bytes for this algorithm
                    key = System.Text.Encoding.ASCII.GetBytes("password12345678");
                    if (designatedAlgorithm == EncryptionAlgorithm.RijndaelManaged)
                    {
                        //IV has to be 16 bytes for this algorithm
                        IV = System.Text.Encoding.ASCII.GetBytes("init vec is big.");
                    }
                    else {
                        //IV has to be atleast 8 bytes for this algorithm
                        IV = System.Text.Encoding.ASCII.GetBytes("init vec");
                    }



                }
                else
                {

                    //Key has to be 8 bytes for this algorithm
                    key = System.Text.Encoding.ASCII.GetBytes("password");
                    //IV has to be atleast 8 bytes for this algorithm
                    IV = System.Text.Encoding.ASCII.GetBytes("init vec");
                }

                //Set IV
                encryptor.IV = IV;
                //Encrypt using designatedAlgorithm
                encryptedBytes = encryptor.Encrypt(plainBytes, key);
                //Retrieve IV
                IV = encryptor.IV;
                key = encryptor.Key;
                //Convert the bytes to a base64 string
                encrypted = Convert.ToBase64String(encryptedBytes);
                return encrypted;
            }
            catch (Exception e)
            {
                throw new Exception("QBWC1028: Exception encrypting. ", e);
            }

        }



        /// <summary>
        /// Writes ciphertext as given; the application's subkey must already exist under the
        /// product key, since OpenSubKey does not create it.
        /// </summary>
        private void setPWInRegistry(String AppName, string pwd)
        {
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software",true);
            RegistryKey intuit = software.OpenSubKey("Intuit",true);
            RegistryKey product = intuit.OpenSubKey(myProductName,true);
            RegistryKey path = product.OpenSubKey(AppName,true);
            path.SetValue("Password", pwd);
            path.Close();
            product.Close();
            intuit.Close();
            software.Close();
        }

        /// <summary>
        /// Returns "" when the app key has no value named exactly Password, and also when
        /// decrypting with masterKey fails, so callers cannot tell a missing entry from a wrong
        /// key.
        /// </summary>
        private string getPWFromRegistry(String AppName)
        {
            String encryptedPassword = "";
            String passwordToUse = "";
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software",true);
            RegistryKey intuit = software.OpenSubKey("Intuit",true);
            RegistryKey product = intuit.OpenSubKey(myProductName,true);
            RegistryKey path = product.OpenSubKey(AppName,true);
            foreach (String value_name in path.GetValueNames())
            {
                if (value_name.Equals("Password"))
                {
                    encryptedPassword = path.GetValue("Password").ToString();
                    passwordToUse = decryptWithKey(encryptedPassword, masterKey);
                    break;
                }

            }
            path.Close();
            product.Close();
            intuit.Close();
            software.Close();
            return passwordToUse;
        }

        /// <summary>
        /// Stored as the string form of the Boolean, the same form setAllWSWithSaveThisPassword and
        /// clearAllStoredPasswords write as literal text.
        /// </summary>
        private void setSaveThisPassword(string AppName, Boolean saveThisPassword)
        {
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software",true);
            RegistryKey intuit = software.OpenSubKey("Intuit",true);
            RegistryKey product = intuit.OpenSubKey(myProductName,true);
            RegistryKey path = product.OpenSubKey(AppName,true);

            path.SetValue("saveThisPassword", saveThisPassword);
            Logger.getLogger().log("setSaveThisPassword()", "saveThisPassword(" + AppName + ") set to = " + saveThisPassword.ToString());
            path.Close();
            product.Close();
            intuit.Close();
            software.Close();

        }

        /// <summary>
        /// A missing saveThisPassword value reads as null, which Convert.ToBoolean turns into
        /// false.
        /// </summary>
        private Boolean getSaveThisPassword(string AppName)
        {
            Boolean saveThisPassword = false;
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software",true);
            RegistryKey intuit = software.OpenSubKey("Intuit",true);
            RegistryKey product = intuit.OpenSubKey(myProductName,true);
            RegistryKey path = product.OpenSubKey(AppName,true);
            saveThisPassword = Convert.ToBoolean(path.GetValue("saveThisPassword"));
            Logger.getLogger().log("getSaveThisPassword()", "saveThisPassword(" + AppName + ") = " + saveThisPassword.ToString()); 
            path.Close();
            product.Close();
            intuit.Close();
            software.Close();

            return saveThisPassword;
        }

        /// <summary>
        /// The plaintext is cached first, so it is usable for this process even when the user
        /// declines to save it or no master key is loaded. Returns true only when it was encrypted
        /// and written to the registry.
        /// </summary>
        public bool setPassword(string appName, string pw)
        {
            // NameValueCollection.Add appends to an existing key's values instead of replacing
            // them, so Remove first keeps exactly one password per app.
            passwordCache.Remove(appName);
            passwordCache.Add(appName, pw);

            // With masterKey null there is no key to encrypt with, so nothing is asked or stored.
            if (masterKey != null)
            {
                DialogResult dr;
                dr = MessageBox.Show("Do you want to save this password?", "QBWebConnector " + QBWebConnector.productVersion, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (dr == DialogResult.Yes)
                {
                    string encryptedPassword = encryptWithKey(pw, masterKey);
                    setPWInRegistry(appName, encryptedPassword);
                    setSaveThisPassword(appName, true);
                    return true;
                }
                else
                {
                    setSaveThisPassword(appName, false);
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Looks in three places in turn: the cache, the registry (only when masterKey is
        /// non-empty), then a dialog if interactive is true. Example: a cache miss with masterKey
        /// null and interactive false returns null; a cache miss with a key but no stored Password
        /// and interactive false returns "".
        /// </summary>
        public String getPassword(string appName, Boolean interactive)
        {
            string appPwdToUse = passwordCache[appName];

            if (appPwdToUse == null)
            {
                if (masterKey != null && masterKey != "")
                {
                    //try reading the password from the registry.
                    appPwdToUse = getPWFromRegistry(appName);
                }

                // An empty result from the registry covers both a missing value and a failed
                // decryption, and either one falls through to the dialog.
                if (appPwdToUse != null && appPwdToUse != "")
                {
                    // If we do find the password in the registry use it
                    // Cache it for subsequent using
                    passwordCache.Remove(appName);
                    passwordCache.Add(appName, appPwdToUse);
                } 
                else if (interactive)
                {
                    // Couldnt find the password in the registry so get the user
                    // to input it. Once he does we set that back to the registry and
                    // cache
                    QWCAppPassword fmQBWCAppPassword = new QWCAppPassword();
                    fmQBWCAppPassword.AppName = appName;
                    DialogResult dr;
                    dr = fmQBWCAppPassword.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        appPwdToUse = fmQBWCAppPassword.Password;
                        // setPassword caches the entered password and asks whether to save it in
                        // the registry.
                        setPassword(appName, appPwdToUse);
                    }

                    // Disposed whether or not the user pressed OK; if it was cancelled,
                    // appPwdToUse keeps its earlier null or "".
                    fmQBWCAppPassword.Dispose();
                }
            }
            return appPwdToUse;
        }

        /// <summary>
        /// Blanks Password and sets saveThisPassword to "False" in every app key that has a
        /// Password value (name matched case-insensitively and trimmed). App keys without one are
        /// left alone, and passwordCache is not touched, so cached plaintext stays usable for this
        /// process.
        /// </summary>
        public void clearAllStoredPasswords()
        {
            RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true);
            software.CreateSubKey("Intuit").Close();
            software.Close();
            RegistryKey rKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey Intuit = rKey.OpenSubKey("Intuit", true);
            RegistryKey ConnectedApp = Intuit.OpenSubKey(myProductName, true);
            String[] appNames = ConnectedApp.GetSubKeyNames();
            RegistryKey appKey = null;
            for (int i = 0; i < appNames.Length; i++)
            {
                if (!appNames[i].ToUpper().Equals("SCHEDULER") &&
                    !appNames[i].ToUpper().Equals("VERSION"))
                {
                    if (appKey != null)
                        appKey.Close();
                    appKey = ConnectedApp.OpenSubKey(appNames[i], true);

                    //Clear any stored passwords
                    String[] value_names = appKey.GetValueNames();
                    foreach (String value_name in value_names)
                    {
                        if (value_name.ToUpper().Trim().Equals("PASSWORD"))
                        {
                            appKey.SetValue("saveThisPassword", "False");
                            appKey.SetValue("Password", "");
                        }
                    }
                }
            }

            if (appKey != null)
                appKey.Close();

            ConnectedApp.Close();
            Intuit.Close();
            rKey.Close();
        }

        /// <summary>
        /// Two-step change. If a user key is in memory, the user must re-enter and verify it; if
        /// stdMK is in memory, that step is skipped; if masterKey is null, nothing changes. Then a
        /// new key is read, and all passwords are re-encrypted from the old key to the new one.
        /// </summary>
        public void changeMK()
        {
            Logger.getLogger().log("changeMK()", "********************* ChangeMK -- Started. *********************");
            Logger.getLogger().log("changeMK()", "Checking if QBWebConnector has master key in memory");
            /*If QBWC has a master key other than std MK, get it from the user anyway.
            It may happen that there was some exception while getting MK when QBWC was laoded and masterKey is null.*/
            string oldMasterKey = masterKey; //if we're generating a new one, old MK may be null
            // Only a non-empty key other than stdMK needs confirming, because stdMK is built in
            // and gives no protection to confirm.
            if (masterKey != null && masterKey.Length > 0 && !masterKey.Equals(stdMK))//If there's an intial key (possibly not null, but masterKey is in memory and not the broken standard one)
            {
                Logger.getLogger().log("changeMK()", "QBWebConnector has user's own master key.");
                System.Windows.Forms.MessageBox.Show("Changing master key is a two step process. For security reasons, you must enter your current master key before you can set a new master key.", "Change master key", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                //Ask the user for the original master key.
                if (getMKFromUser(false) == false)
                {
                    MessageBox.Show("QBWC1038:No master key entered.  Master Key is unchanged", "Change master key", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    //The user cancelled out of the dialog.
                    Logger.getLogger().log("changeMK()", "QBWC1038: User cancelled from master key input. Need master key to continue.");
                    // getMKFromUser set masterKey to null on cancel, so the saved key is put back.
                    masterKey = oldMasterKey;
                    Logger.getLogger().log("changeMK()", "Master key was not changed.");
                    Logger.getLogger().log("changeMK()", "********************* ChangeMK() -- Ended. *********************");
                    return;
                }
                else
                {
                    // just checking if they're right again
                    if (verifyMasterKey() == false)
                    {
                        MessageBox.Show("QBWC1038:Incorrect master key entered.  Master Key is unchanged", "Change master key", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Logger.getLogger().log("changeMK()", "QBWC1038: User entered invalid master key input. Need master key to continue.");
                        masterKey = oldMasterKey;
                        Logger.getLogger().log("changeMK()", "Master key was not changed.");
                        Logger.getLogger().log("changeMK()", "********************* ChangeMK() -- Ended. *********************");
                        return;
                    }
                    else
                        Logger.getLogger().log("changeMK()", "Current master key provided by user is valid.");
                }
            }

            // A null old key means nothing can be decrypted, so the change stops here and
            // masterKey remains null.
            if (oldMasterKey == null)
            {
                Logger.getLogger().log("ChangeMK()", "Got to entering new key with null old key, bailing");
                MessageBox.Show("QBWC1038:No original master key provided.  Master Key is unchanged", "Change master key", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            //Ask user to give a new master key.
            Logger.getLogger().log("changeMK()", "Asking user for a new master key.");
            // The new key is not verified, because RandText still holds the old key's encryption
            // until the re-encryption below.
            if (getMKFromUser(false) == true)
            {
                bool success = false;
                Logger.getLogger().log("changeMK()", "Trying to set all passwords encrypted with new master key.");
                // Returns false if any stored password did not decrypt with the old key; see the
                // rollback below.
                success = setAllPasswordsWithNewKey(oldMasterKey, masterKey);
                Logger.getLogger().log("changeMK()", "success = " + success);
                if (success)
                {
                    //Set this randText encrypted with the new master key. We'll use this to verify the master key in case of incorrect master key.
                    setRandText(encryptWithKey(randText, masterKey));
                    Logger.getLogger().log("changeMK()", "Encrypted and stored random text with new master key.");
                    // HaveMK becomes true even when the old key was stdMK, so from the next start
                    // the user is prompted for the new key.
                    setHaveMK(true);
                    System.Windows.Forms.MessageBox.Show("Master Key changed successfully!", "Change Master Key", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Logger.getLogger().log("changeMK()", "New master key accepted.");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("QBWC1038: Problem updating stored passwords with new master key, passwords may need to be reset", "Change Master Key", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    Logger.getLogger().log("changeMK()", "Problem updating stored passwords with new master key, using old master key");
                    // Reverses the rewrite: entries now under the new key go back to the old one,
                    // while entries that failed still hold old-key ciphertext, fail to decrypt
                    // with the new key and are skipped; RandText is rewritten under the old key.
                    setAllPasswordsWithNewKey(masterKey, oldMasterKey); //what was re-encrypted goes back to the old master key
                    masterKey = oldMasterKey; //set it back again to old master key
                }
            }
            else
                masterKey = oldMasterKey; //cancelled: keep the old master key
            // Reached after success, after rollback and after a cancelled new-key dialog, in which
            // case getMKFromUser had set masterKey to null and the old key is put back.
            Logger.getLogger().log("changeMK()", "********************* ChangeMK() -- Ended. *********************");
        }

    }
}
