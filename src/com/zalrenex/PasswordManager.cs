/*
 * Decides whether a password grants admin rights or rights on a given centrale, and remembers the
 * last password entered. Both checks shift each of the 8 characters down by the key character at
 * the same position, modulo 256. The result is then compared with today's date and hour for the
 * admin form, or with the centrale number written on 8 digits. CurrentPassword is the shared
 * state: assigning it raises AdminLoggedIn or AdminLoggedOut when admin status changes, and the
 * static constructor may seed it from password.txt. Centrale passwords accepted with add set are
 * kept per serial number for isCentraleAdmin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace com.zalrenex
{
    /// <summary>
    /// PasswordManager 
    /// - permet de retrouver, à partir d'un numéro de centrale, si l'utilisateur a les droits sur cette centrale
    /// 
    /// Les mots de passe utilisés pour se connecter et accéder à certaines fonctions sont de deux formes :
    /// - centrale: le numéro de la centrale (PGT_PROD_CODEPRODUIT) formatté sur 8 chiffres crypté sur 8 chiffres en utilisant la clé de cryptage
    /// - admin   : l'année sur 4 chiffres suivi du mois sur deux chiffres, du jour sur deux chiffres puis des heures sur deux chiffres suivant les codes suivant :
    ///				 dans un premier cas, on ajoute 20 heures pour indiquer la durée de validité de l'autorisation
    ///				 dans un second cas, les heures peuvent aussi prendre les valeurs 99 pour des mots de passe valides indéfiniment
    ///              puis l'ensemble est crypté sur 8 caractères en utilisant la clé de cryptage
    /// 
    ///  </summary>
    public static class PasswordManager
    {
        /// <summary>
        /// Backing store; isAdminPassword with add set writes here directly, bypassing the setter,
        /// so no event fires on that path.
        /// </summary>
        private static string _currentPassword;
        /// <summary>Rappelle le dernier mot de passe entré par l'utilisateur pour étre utilisé lors du changement de centrale</summary>
        public static string CurrentPassword
        {
            get
            {
                return _currentPassword;
            }
            set
            {
                // Status is computed before the field is overwritten so the old and new passwords
                // can be compared; null counts as non-admin.
                bool wasAdmin = isAdminPassword(_currentPassword, false);
                bool isAdmin = isAdminPassword(value, false);
                _currentPassword = value;
                LaunchEvents(wasAdmin, isAdmin);
            }
        }

        public static event EventHandler AdminLoggedIn;
        public static event EventHandler AdminLoggedOut;

        private static void LaunchEvents(bool wasAdmin, bool isAdmin)
        {
            // Events fire only on a transition: admin to non-admin raises AdminLoggedOut, the
            // reverse raises AdminLoggedIn, both with a null sender.
            if (wasAdmin != isAdmin)
            {
                if(wasAdmin && AdminLoggedOut!=null)
                {
                    AdminLoggedOut(null, EventArgs.Empty);
                }
                else if (isAdmin && AdminLoggedIn != null)
                {
                    AdminLoggedIn(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Keyed by centrale serial number; a later password for the same serial replaces the
        /// earlier one.
        /// </summary>
        private static Dictionary<string, string> _centralesPasswords = new Dictionary<string, string>();

        public static void SetCentralePassword(string centraleSN, string password)
        {
            _centralesPasswords[centraleSN] = password;
        }
        /// <summary>clé de cryptage des mots de passe</summary>
        private static char[] key = "CHANGEME".ToCharArray();
        /// <summary>
        /// charge automatiquement le premier paswword admin valide trouvé dans le fichier password.txt (AdminPassword)
        /// </summary>
        static PasswordManager()
        {
            // Lines of password.txt in this directory are tried in order and the first admin-valid
            // one becomes current, so a file with none leaves the password null.
            var filename = Path.Combine(LocalDirectory.ExecutablePathOnly, "password.txt");
            if (File.Exists(filename))
            {
                string[] pwds = File.ReadAllLines(filename);
                foreach (string pwd in pwds)
                {
                    if (isAdminPassword(pwd, false))
                    {
                        CurrentPassword = pwd;
                        break;
                    }
                }
            }
        }


        /// <summary>contrôle si le dernier mot de passe reçu est le mot de passe administrateur</summary>
        public static bool isAdmin()
        {
            return isAdminPassword(_currentPassword, false);
        }

        /// <summary>contrôle si le dernier mot de passe reçu est le mot de passe de la centrale<param name="centraleSN">Centrale Serial Number</param></summary>
        public static bool isCentraleAdmin(string centraleSN)
        {
            // Checks the password stored for this serial, not CurrentPassword, and is false for a
            // serial never registered.
            return _centralesPasswords.ContainsKey(centraleSN) && isCentralePassword(centraleSN, _centralesPasswords[centraleSN], false);
        }

        /// <summary>contrôle si le mot de passe passé en paramètre est le mot de passe administrateur</summary>
        public static bool isAdminPassword(string pwd, bool add)
        {
            if (string.IsNullOrEmpty(pwd))
            {
                return false;
            }
            // Special form: a fixed literal followed by today's day of month plus 42, compared
            // ordinally; on the 5th the suffix is 47.
            if (pwd.Equals("ADMIN_PASSWORD_PLACEHOLDER" + (DateTime.Now.Day + 42).ToString(), StringComparison.Ordinal))
            {
                if (add)
                { _currentPassword = pwd; }
                return true;
            }
			if(pwd.Length!=8)
			{ return false;}
            
			int [] pwdPass= new int[8];
			for(int i = 0 ; i < pwd.Length; ++i)
			{
				// A character one above the key character decodes to 0, and a character equal to
				// it decodes to 255. For the admin form the decoded values must be digits 0 to 9.
				pwdPass[i] = ((255 + pwd[i]-key[i])%256);
			}
            try
            {
                // Values are read in pairs: the year after 2000, then month, day and hour code,
                // each compared with the local clock.
                int n = 2000 + pwdPass[0] * 10 + pwdPass[1];
                if (n != DateTime.Now.Year)
                {
                    return false;
                }
                n = pwdPass[2] * 10 + pwdPass[3];
                if (n != DateTime.Now.Month)
                {
                    return false;
                }
                n = pwdPass[4] * 10 + pwdPass[5];
                if (n != DateTime.Now.Day)
                {
                    return false;
                }
                n = pwdPass[6] * 10 + pwdPass[7];
                // Hour codes 30 to 54 mean hour plus 20. At 14:xx, code 34 gives 14 and code 35
                // gives 15, so both are accepted, while 36 is rejected. A password is therefore
                // valid during its hour and the hour before.
                if (n >= 30 && n <= 54)
                {
                    n -= 20;
                    if (n >= DateTime.Now.Hour)
                    {
                        if (n <= (DateTime.Now.Hour + 1))
                        {
                            if (add)
                            { _currentPassword = pwd; }
                            return true;
                        }
                    }
                }
                // si l'on trouve 99, le mot de passe est valable indéfiniment
                if (n == 99)
                {
                    if (add)
                    { _currentPassword = pwd; }
                    return true;
                }

            }
            catch
            {
            }


            return false;
        }
        /// <summary>contrôle si le mot de passe passé en paramètre est valide pour la centrale passée en paramètre</summary>
        public static bool isCentralePassword(string centraleSN, string pwd, bool add)
        {
            int cNum;
            // The serial must parse as an int and the password must be exactly 8 characters;
            // anything else is rejected.
            if (string.IsNullOrEmpty(centraleSN) || string.IsNullOrEmpty(pwd) || pwd.Length != 8 || !int.TryParse(centraleSN, out cNum))
            {
                return false;
            }
            // Accepted serials run from 1 to 99999998.
            if (cNum <= 0 || cNum >= 99999999)
            {
                return false;
            }
            // Serial 1234 becomes "00001234".
            string cStr = string.Format("{0:00000000}", cNum);
            int[] pwdPass = new int[8];
            for (int i = 0; i < pwd.Length; ++i)
            {
                pwdPass[i] = ((255 + pwd[i] - key[i]) % 256);
            }

            for (int i = 0; i < 8; ++i)
            {
                // Each padded digit character is compared with the decoded value as a character
                // code, so decoded values must be 48 to 57. The admin form expects raw digit
                // values instead.
                if (cStr[i] != pwdPass[i])
                {
                    return false;
                }
            }
            if (add)
            {
                // Only a matching password is stored, which makes isCentraleAdmin true for this
                // serial afterwards.
                SetCentralePassword(centraleSN, pwd);
            }
            return true;
        }
        /// <summary>efface le mot de passe courant</summary>
        public static void Logout()
        {
           // Goes through the setter, so AdminLoggedOut fires if the previous password was admin.
           CurrentPassword = null;
        }
    }
}
