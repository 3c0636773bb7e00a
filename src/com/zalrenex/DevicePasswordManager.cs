using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace com.zalrenex
{
    // Représente un evenement de demande de mot de passe
    public class PasswordRequestEventArgs : EventArgs
    {
        /// <summary>
        /// DeviceId is the lookup key. The handler fills Password and RememberPassword; a null
        /// Password means the user canceled.
        /// </summary>
        public string DeviceId { get; }
        public string Password { get; set; }
        public bool RememberPassword { get; set; }
        public RequestType Type { get; }
        public bool CanRememberPassword { get; }

        public PasswordRequestEventArgs(string key, RequestType type, bool canRememberPassword)
        {
            DeviceId = key;
            Type = type;
            CanRememberPassword = canRememberPassword;
        }
    }

    public class BadPasswordEventArgs : EventArgs
    {
        public string DeviceId { get; }

        public BadPasswordEventArgs(string key)
        {
            DeviceId = key;
        }
    }

    // Gestionnaire de mot de passe
    public class DevicePasswordManager
    {
        // Singleton instance
        private static volatile DevicePasswordManager _instance = null;
        private readonly string _passwordFilePath;

        private static readonly object _lock = new object();

        /// <summary>
        /// The last request outcome per device. IsLoginFailed, IsLoginError and IsLoginCanceled
        /// read these states.
        /// </summary>
        private enum RequestPasswordState
        {
            Canceled,
            Failed,
            Error,
            Done
        }

        // Dictionary to store the encrypted passwords for devices
        private Dictionary<string, string>? _encryptedPasswords;
        /// <summary>
        /// Only passwords the user chose to remember. These are persisted to the password file,
        /// while the dictionary above holds every password known in this session.
        /// </summary>
        private Dictionary<string, string>? _savedEncryptPasswords;
        private Dictionary<string, RequestPasswordState> _requestPasswordStates;

        public static event EventHandler<PasswordRequestEventArgs> PasswordRequested;
        public static event EventHandler<BadPasswordEventArgs> BadPasswordEnteredThreeTimes;

        /// <summary>
        /// Consecutive forced re-asks per device. It is cleared on any normal lookup and raises
        /// BadPasswordEnteredThreeTimes when it reaches the limit.
        /// </summary>
        private Dictionary<string, int> _failedAttempts = new Dictionary<string, int>();
        private const int MaxFailedAttempts = 3;

        // Private constructor to prevent external instantiation
        private DevicePasswordManager()
        {
            // Constructed lazily on first use of Instance. Remembered passwords are read from this
            // file right away.
            _passwordFilePath = Path.Combine(LocalDirectory.getApplicationDataPath(), "sensor_passwords.json");
            _encryptedPasswords = new Dictionary<string, string>();
            _savedEncryptPasswords = new Dictionary<string, string>();
            _requestPasswordStates = new Dictionary<string, RequestPasswordState>();
            LoadSavedPasswords();
        }

        // Public static property to access the singleton instance
        public static DevicePasswordManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new DevicePasswordManager();
                        }
                    }
                }
                return _instance;
            }
        }

        // Static methods for easy calling from external code

        public static string GetPassword(string key, bool askAgain, RequestType? type = null)
        {
            // askAgain skips stored passwords and counts as a failed attempt; see
            // GetPasswordInternal.
            return Instance.GetPasswordInternal(key, askAgain, false, type);
        }

        /// <summary>
        /// Never raises PasswordRequested. Returns null when nothing is stored.
        /// </summary>
        public static string TryGetPasswordFromMemory(string key)
        {
            return Instance.GetPasswordInternal(key, false, true);
        }

        public static void SetPassword(string key, string password, bool rememberPassword)
        {
            Instance.SetPasswordInternal(key, password, rememberPassword);
        }

        public static void RemovePassword(string key)
        {
            Instance.RemovePasswordInternal(key);
        }

        public static string ActivatePassword(string key, bool keep = true)
        {
            return Instance.ActivatePasswordInternal(key, keep);
        }

        public static string ChangePassword(string key, bool keep = true)
        {
            return Instance.ChangePasswordInternal(key, keep);
        }

        public static bool IsPasswordSet(string key)
        {
            return Instance.IsPasswordSetInternal(key);
        }

        public static bool IsRemembered(string key)
        {
            return Instance.IsRememberedInternal(key);
        }

        /// <summary>
        /// This and the checks below read the state dictionary without taking the lock.
        /// </summary>
        public static bool IsLoginCanceled(string key)
        {
            return Instance._requestPasswordStates.TryGetValue(key, out RequestPasswordState value) && value == RequestPasswordState.Canceled;
        }

        public static bool HasPasswordBeenRequested(string key)
        {
            return Instance._requestPasswordStates.ContainsKey(key);
        }

        public static bool ClearPasswordRequestState(string key)
        {
            lock (_lock)
            {
                return Instance._requestPasswordStates.Remove(key);
            }
        }

        public static bool CanRequestPassword()
        {
            // True only when at least one handler is subscribed, since RequestPassword returns
            // null without raising anything otherwise.
            return PasswordRequested != null && PasswordRequested.GetInvocationList().Length > 0;
        }

        //Gestion de l'autorisation de la sauvegarde des mots de passe
        static bool _allowPasswordSaving = false;
        public static void SetAllowPasswordSaving(bool allow)
        {
            _allowPasswordSaving = allow;
        }

        // Internal methods that perform the actual operations

        // Récupère le mot de passe associé à une clé
        // askAgain : force la demande de mot de passe si la clé n'est pas déjà définie ou est incorrecte
        // ignoreAsk : n'affiche pas de demande de mot de passe même si la clé n'est pas définie
        private string GetPasswordInternal(string key, bool askAgain, bool ignoreAsk, RequestType? requestType = null)
        {
            // Is login failed
            askAgain |= !ignoreAsk && IsLoginFailed(key);

            lock (_lock)
            {
                if (askAgain)
                {
                    // Removes the stored password, including the file copy, and records a Failed
                    // state, so stale credentials are not returned.
                    LoginFailedInternal(key);
                    HandleFailedLoginAttempt(key);
                }
                else if (!ignoreAsk)
                {
                    // Any normal lookup resets the counter, so the limit applies only to
                    // consecutive forced re-asks.
                    ResetFailedAttempts(key);
                }
            }

            // Check for max failed attempts
            if (!ignoreAsk && _failedAttempts.ContainsKey(key) && _failedAttempts[key] >= MaxFailedAttempts)
            {
                // From the third consecutive forced ask, the call throws instead of prompting. The
                // counter is cleared only by a call with askAgain false and no Failed state.
                throw new InvalidOperationException("Maximum failed attempts reached for device: " + key);
            }

            // Cherche dans la mémoire
            if (!askAgain)
            {
                if (_encryptedPasswords.TryGetValue(key, out string encryptedPassword))
                {
                    return DecryptPassword(encryptedPassword);
                }
                // Cherche dans le fichier
                else if (_savedEncryptPasswords.TryGetValue(key, out encryptedPassword))
                {
                    // Enregistre en mémoire
                    lock (_lock)
                    {
                        _encryptedPasswords[key] = encryptedPassword;
                    }
                    return DecryptPassword(encryptedPassword);
                }
            }

            if (ignoreAsk)
            {
                return null;
            }
            // Demande le mot de passe
            var password = RequestPassword(key, requestType ?? (askAgain ? RequestType.Retry : RequestType.Invite), out bool rememberPassword);
            if (password != null)
            {
                SetPasswordInternal(key, password, rememberPassword);
            }
            return password;
        }

        // Définit le mot de passe associé à la clé
        private void SetPasswordInternal(string key, string password, bool rememberPassword)
        {
            // Empty or invalid passwords are silently dropped, so a value a handler returns can
            // still leave nothing stored; see DevicePasswordValidator.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(password) || !DevicePasswordValidator.IsValid(password))
            {
                return;
            }
            lock (_lock)
            {
                // Encrypt the password and store it in memory
                var encryptedPassword = EncryptPassword(password);
                // Stockage dans le fichier
                if (rememberPassword)
                {
                    _savedEncryptPasswords[key] = encryptedPassword;
                    SavePasswords();
                }
                else
                {
                    // Not remembering removes any copy in the file. This also clears the in-memory
                    // entry and the request state, and the memory entry is then set again below.
                    RemovePasswordInternal(key);
                }
                // Stockage en mémoire (a la fin car doit etre fait apres la sauvegarde du mot de passe. Permet de signaler la fin au thread appelant
                _encryptedPasswords[key] = encryptedPassword;
            }
        }

        // Retire le mot de passe associé à la clé
        private void RemovePasswordInternal(string key)
        {
            lock (_lock)
            {
                if (_encryptedPasswords.ContainsKey(key))
                {
                    _encryptedPasswords.Remove(key);
                }
                if (_savedEncryptPasswords.ContainsKey(key))
                {
                    _savedEncryptPasswords.Remove(key);
                    SavePasswords();
                }
                // Always clears the request state, so a following Add of a state for the same key
                // cannot hit a duplicate.
                _requestPasswordStates.Remove(key);
            }
        }

        // Envoi une notification pour activer le capteur
        private string ActivatePasswordInternal(string key, bool keep = true)
        {
            // The request is raised even when keep is false; in that case the answer is returned
            // without being stored.
            var password = RequestPassword(key, RequestType.Activate, out bool rememberPassword);
            if (password != null)
            {
                if (keep)
                {
                    SetPasswordInternal(key, password, rememberPassword);
                }
            }

            return password;
        }

        // Envoi une notification pour changer le mot de passe du capteur
        private string ChangePasswordInternal(string key, bool keep = true)
        {
            var password = RequestPassword(key, RequestType.Change, out bool rememberPassword);

            if (password != null)
            {
                if (keep)
                {
                    SetPasswordInternal(key, password, rememberPassword);
                }
            }

            return password;
        }

        //Vérifie si le mot de passe est défini pour la clé
        private bool IsPasswordSetInternal(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            return _encryptedPasswords.ContainsKey(key) || _savedEncryptPasswords.ContainsKey(key);
        }

        //Vérifie si le mot de passe est mémorisé pour la clé
        private bool IsRememberedInternal(string key)
        {
            return _savedEncryptPasswords.ContainsKey(key);
        }

        // Save passwords to file as JSON
        private void SavePasswords()
        {
            // Only the DPAPI-encrypted Base64 strings are written, so the file can be read back
            // only by the same Windows user.
            string json = JsonConvert.SerializeObject(_savedEncryptPasswords, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(_passwordFilePath, json);
        }

        // Load passwords from file (JSON format)
        private void LoadSavedPasswords()
        {
            if (File.Exists(_passwordFilePath))
            {
                string json = File.ReadAllText(_passwordFilePath);
                // An empty or "null" JSON file gives an empty dictionary instead of null.
                _savedEncryptPasswords = JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
                foreach (var pair in _savedEncryptPasswords)
                {
                    _encryptedPasswords[pair.Key] = pair.Value;
                }
            }
        }

        private void HandleFailedLoginAttempt(string key)
        {
            if (!_failedAttempts.ContainsKey(key))
            {
                _failedAttempts[key] = 0;
            }
            _failedAttempts[key]++;

            if (_failedAttempts[key] >= MaxFailedAttempts)
            {
                // Notify the user that the maximum number of failed attempts has been reached
                BadPasswordEnteredThreeTimes?.Invoke(this, new BadPasswordEventArgs(key));
                // Remove before Add because Dictionary.Add throws on an existing key.
                _requestPasswordStates.Remove(key);
                _requestPasswordStates.Add(key, RequestPasswordState.Error);
            }
        }

        private void ResetFailedAttempts(string key)
        {
            _failedAttempts.Remove(key);
        }

        // Encrypt password using DPAPI on Windows
        private static string EncryptPassword(string plainText)
        {
            // DPAPI in CurrentUser scope: another user account or machine cannot decrypt the
            // stored value, and Unprotect throws instead.
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            var encryptedBytes = ProtectedData.Protect(plainBytes, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedBytes);
        }

        // Decrypt password using DPAPI on Windows
        private static string DecryptPassword(string encryptedText)
        {
            var encryptedBytes = Convert.FromBase64String(encryptedText);
            var plainBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plainBytes);
        }

        private static bool CanRememberPassword()
        {
            return _allowPasswordSaving;
        }

        // Envoi une notification pour demander le mot de passe
        private String RequestPassword(string key, RequestType mode, out bool rememberPassword)
        {
            // With no subscriber the request counts as canceled but records no state, unlike a
            // handler that returns null.
            if (PasswordRequested == null)
            {
                rememberPassword = false;
                return null;
            }

            lock (_lock)
            {
                _requestPasswordStates.Remove(key);
            }
            String password = null;
            bool remember = false;

            EventHandler<PasswordRequestEventArgs> handler = null;
            // The handler catches the answer from the same synchronous Invoke. It is filtered by
            // DeviceId because several requests for different devices can be pending, and it
            // removes itself after the first match.
            handler = (sender, e) =>
            {
                if (e.DeviceId == key)
                {
                    password = e.Password;
                    // Remembering also requires that saving is globally allowed at the moment the
                    // answer arrives.
                    remember = e.RememberPassword && CanRememberPassword();
                    PasswordRequested -= handler;
                }
            };
            PasswordRequested += handler;
            PasswordRequested?.Invoke(null, new PasswordRequestEventArgs(key, type: mode, canRememberPassword: CanRememberPassword()));
            rememberPassword = remember;

            lock (_lock)
            {
                // The state was removed above, but without the lock held in between, so a
                // concurrent request for the same key may have set it again; it is overwritten.
                _requestPasswordStates[key] =
                    password == null 
                    ? RequestPasswordState.Canceled 
                    : RequestPasswordState.Done;
            }
            return password;
        }

        // Indique que le login a échoué
        public static void LoginFailed(string key)
        {
            Instance.LoginFailedInternal(key);
        }

        private void LoginFailedInternal(string key)
        {
            RemovePasswordInternal(key);
            // The state is overwritten under the lock, so a concurrent writer cannot cause a
            // duplicate key.
            lock (_lock)
            {
                _requestPasswordStates[key] = RequestPasswordState.Failed;
            }
        }

        // Informe que le login a une erreur
        public static void LoginError(string key)
        {
            Instance.LoginErrorInternal(key);
        }

        private void LoginErrorInternal(string key)
        {
            RemovePasswordInternal(key);
            lock (_lock)
            {
                _requestPasswordStates[key] = RequestPasswordState.Error;
            }
        }

        // Vérifie si le failed est signalé
        public static bool IsLoginFailed(string key)
        {
            return Instance._requestPasswordStates.TryGetValue(key, out RequestPasswordState value) && RequestPasswordState.Failed == value;
        }

        // Vérifie si l'error est signalé
        public static bool IsLoginError(string key)
        {
            return Instance._requestPasswordStates.TryGetValue(key, out RequestPasswordState value) && RequestPasswordState.Error == value;
        }
    }

    public class DevicePasswordCanceledException : OperationCanceledException
    {
        public string DeviceId { get; }
        public string FilePath { get; }

        public DevicePasswordCanceledException(string deviceId, string filePath)
            : base($"Password entry canceled for device {deviceId}")
        {
            DeviceId = deviceId;
            FilePath = filePath;
        }
    }
}
