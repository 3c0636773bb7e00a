using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Text;
using System.Runtime.InteropServices;


using System.Threading;
using System.Drawing.Imaging;
using com.zalrenex.welrilio.view.Properties;



namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Form to display the application splash screen 
    /// </summary>
    public class SplashScreen : Form
    {
        private PictureBox _logoPictureBox;
        private Label _titleLabel;
        private Label _versionLabel;
        private Label _loadingLabel;
        // Utiliser ModernProgressBar au lieu de ProgressBar
        private ModernProgressBar _progressBar;
        private static SplashScreen _instance;
        private bool _isAnimating;
        private bool _animationCancelled;
        private PrivateFontCollection _customFonts;
        private Font _gothamFont;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Class constructor
        /// </summary>
        public SplashScreen()
        {
            // The designer's InitializeComponent runs first so the form size is set before the
            // controls are built and positioned.
            InitializeComponent();
            InitializeComponents();
            InitializeUIElements();
            
            // Centring on Load and Resize uses the final form size, not the size at construction
            // time.
            this.Load += SplashScreen_Load;
            this.Resize += SplashScreen_Resize;
        }
        
        private void SplashScreen_Load(object sender, EventArgs e)
        {
            CenterAllControls();
        }
        
        private void SplashScreen_Resize(object sender, EventArgs e)
        {
            CenterAllControls();
        }
        
        private void CenterAllControls()
        {
            int topOffset = 30;

            // Au lieu de CenterToParent, calculez manuellement :
            int centerY = this.Height / 2 - 100; // -100 pour rapprocher du centre
            int lineSpacing = 20;
            if (_logoPictureBox.Image != null)
            {
                // Calculer la largeur totale des éléments horizontaux
                int totalWidth = _logoPictureBox.Width + lineSpacing + _titleLabel.Width;
                // The logo and the title are centred together as one row, 20 pixels apart.
                int startX = (this.Width - totalWidth) / 2;
                
                // Positionner le logo
                _logoPictureBox.Left = startX;
                _logoPictureBox.Top = Math.Max(topOffset, centerY - _logoPictureBox.Height / 2);
                
                // Positionner le titre à côté du logo
                _titleLabel.Left = _logoPictureBox.Right + lineSpacing;
                // The title's vertical centre is aligned with the logo's.
                _titleLabel.Top = _logoPictureBox.Top + (_logoPictureBox.Height / 2) - (_titleLabel.Height / 2);
            }
            else
            {
                // Without a logo the title is placed at least 50 pixels from the top.
                CenterHorizontally(_titleLabel, Math.Max(topOffset + 20, centerY));
            }

           // Placer la version en bas à droite
            if (_versionLabel != null)
            {
                _versionLabel.Top = this.Height - _versionLabel.Height - 10;
                _versionLabel.Left = this.Width - _versionLabel.Width - 15;
            }
           

            // Place le label de chargement sous les éléments du haut
            if (_titleLabel != null)
            {
                // The loading label goes below whichever of the title and the logo reaches lower.
                int bottomOfTopElements = Math.Max(
                    _titleLabel.Bottom,
                    _logoPictureBox.Image != null ? _logoPictureBox.Bottom : 0
                );
                
                // Ajuste cette valeur pour contrôler la distance entre les éléments supérieurs et le label de chargement
                int loadingLabelTop = bottomOfTopElements + 30;
                
                if (_loadingLabel != null)
                    CenterHorizontally(_loadingLabel, loadingLabelTop);
            }

            // Place la progressBar sous le label de chargement
            if (_progressBar != null && _loadingLabel != null)
                CenterHorizontally(_progressBar, _loadingLabel.Bottom + 20);
        }
        void InitializeComponents()
        {
            // SplashScreen
            this.BackColor = System.Drawing.Color.FromArgb(0, 36, 77); // Couleur de fond plus agréable
            
            // Initialiser la collection de polices personnalisées
            _customFonts = new PrivateFontCollection();

             // Charger l'icône de l'application depuis les ressources
            try {
                System.ComponentModel.ComponentResourceManager resources = 
                    new System.ComponentModel.ComponentResourceManager(typeof(AvelourMain));
                // A missing icon resource leaves the default form icon.
                this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            }
            catch { /* Ignorer les erreurs de ressources manquantes */ }
        }
        
        /// <summary>
        /// Charge une police personnalisée depuis les ressources localisés
        /// </summary>
        /// <param name="resourceName">Nom de la ressource contenant la police</param>
        /// <param name="size">Taille de la police</param>
        /// <returns>Font chargée ou null en cas d'échec</returns>
        private Font LoadCustomFont(string resourceName, float size)
        {
            try
            {
                // Récupérer la police depuis les ressources
                byte[] fontData = null;
                
                try {
                    object resourceObj = com.zalrenex.welrilio.view.Properties.Resources.dxl.GetObject(resourceName);
                    if (resourceObj != null && resourceObj is byte[])
                        fontData = (byte[])resourceObj;
                } catch { }
                
                // If the resource is missing or not a byte array, null is returned and the caller
                // uses Segoe UI.
                if (fontData != null)
                {
                    // Allouer de la mémoire non gérée
                    IntPtr fontPtr = Marshal.AllocCoTaskMem(fontData.Length);
                    
                    // Copier les données de la police dans la mémoire allouée
                    Marshal.Copy(fontData, 0, fontPtr, fontData.Length);
                    
                    // Ajouter la police à la collection
                    _customFonts.AddMemoryFont(fontPtr, fontData.Length);
                    
                    // Retourner une instance de la police
                    return new Font(_customFonts.Families[_customFonts.Families.Length - 1], size, FontStyle.Regular, GraphicsUnit.Pixel);
                }
            }
            catch
            {
                // En cas d'échec du chargement de la police, utiliser une police système
            }
            
            // Si le chargement de la police a échoué, retourner null
            return null;
        }

        void InitializeUIElements()
        {
            _logoPictureBox = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = System.Drawing.Color.Transparent
            };

            // Charger l'image depuis les ressources
            try {
                object resourceObj = Resources.dxl.GetObject("splash_zalrenex");
                if (resourceObj is Bitmap)
                {
                    Bitmap logoImage = (Bitmap)resourceObj;
                    
                    // Utilisez une taille plus grande par défaut
                    int defaultSize = 80; // Agrandir cette valeur selon vos besoins

                     // Déterminer une taille adaptée mais plus grande
                    int logoWidth = Math.Min(logoImage.Width, defaultSize);
                    int logoHeight = Math.Min(logoImage.Height, defaultSize);
                    
                    // Maintenir les proportions tout en rétrécissant les deux dimensions si nécessaire
                    if (logoImage.Width > logoImage.Height) {
                        // Wide images keep the capped width and get a proportional height; for
                        // example, 160 by 80 gives 80 by 40.
                        logoHeight = (int)(logoWidth * ((double)logoImage.Height / logoImage.Width));
                    } else {
                        // Tall or square images keep the capped height; for example, 60 by 120
                        // gives 40 by 80 after the 80 pixel cap.
                        logoWidth = (int)(logoHeight * ((double)logoImage.Width / logoImage.Height));
                    }
                    
                    _logoPictureBox.Size = new Size(logoWidth, logoHeight);
                    _logoPictureBox.Image = logoImage;
                }
            } catch { /* Gérer l'erreur si l'image n'est pas trouvée */ 
                // Without an image the layout places the title alone, centred, rather than next to
                // the logo.
                _logoPictureBox.Image = null;
            }

            this.Controls.Add(_logoPictureBox);

            // Charger la police Gotham
            _gothamFont = LoadCustomFont("GothamBook", 34);
            // Segoe UI bold at 24 is the fallback when the custom font cannot be loaded.
            Font titleFont = _gothamFont ?? new Font("Segoe UI", 24, FontStyle.Bold);
            
            _titleLabel = new Label
            {
                Text = "Avelour",
                Font = titleFont,
                ForeColor = System.Drawing.Color.White,
                BackColor = System.Drawing.Color.Transparent,
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft // Alignement au centre vertical
            };
            this.Controls.Add(_titleLabel);
            
            _versionLabel = new Label
            {
                Text = System.Windows.Forms.Application.ProductVersion,
                Font = new Font("Segoe UI", 9f),
                ForeColor = System.Drawing.Color.FromArgb(200, 200, 200),
                BackColor = System.Drawing.Color.Transparent,
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.BottomRight // Alignement en bas à droite
            };
            this.Controls.Add(_versionLabel);

            _loadingLabel = new Label
            {
                Text = GetTranslatedMessage("Step_Loading"),
                Font = new Font("Segoe UI", 12f),
                ForeColor = System.Drawing.Color.FromArgb(240, 240, 240), // Un peu plus lumineux que blanc
                BackColor = System.Drawing.Color.Transparent,
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter // Alignement au centre
            };
            this.Controls.Add(_loadingLabel);
            
            _progressBar = new ModernProgressBar
            {
                Size = new System.Drawing.Size(300, 8),
                Style = System.Windows.Forms.ProgressBarStyle.Continuous,
                Minimum = 0,
                Maximum = 100,
                Value = 0
            };
            this.Controls.Add(_progressBar);
        }

        // Nouvelle méthode pour centrer un contrôle horizontalement à une position Y donnée
        private void CenterHorizontally(Control control, int topPosition)
        {
            control.Top = topPosition;
            control.Left = (this.Width - control.Width) / 2;
        }

        /// <summary>
        /// Met à jour la progression du chargement avec animation séquentielle
        /// </summary>
        public void UpdateProgress(int value, string message = null)
        {
            // Values outside 0 to 100 are dropped silently, so the bar and the message keep their
            // previous state.
            if (value < 0 || value > 100)
                return;
                
            // Signaler l'annulation de l'animation en cours
            if (_isAnimating)
            {
                // Only a flag is set; the older loop is still on the stack and ends on its next
                // pass, after which it jumps straight to its own target.
                _animationCancelled = true;
            }
            
            // Mettre à jour le message si fourni
            if (!string.IsNullOrEmpty(message))
            {
                _loadingLabel.Text = message;
                // Recentrer le label
                CenterHorizontally(_loadingLabel, _loadingLabel.Top);
            }
            
            // The animation blocks this call until the bar reaches the value or is cancelled, so
            // callers wait for it.
            AnimateProgressSequentially(value);
            
            this.Refresh();
            // The loop above pumps messages only between steps; this call makes the final value
            // and text show at once.
            System.Windows.Forms.Application.DoEvents();
        }
        
        /// <summary>
        /// Anime la progression de manière séquentielle pour toutes les étapes intermédiaires
        /// </summary>
        private void AnimateProgressSequentially(int targetValue)
        {
            // Clearing the cancel flag here, after the caller set it, lets a new animation start
            // even when it replaces one still running further up the call stack.
            _isAnimating = true;
            _animationCancelled = false;
            
            int currentValue = _progressBar.Value;
            int totalSteps = Math.Abs(targetValue - currentValue);
            
            if (totalSteps == 0)
            {
                _isAnimating = false;
                return;
            }
            
            int delay = 200;
            // Pour chaque point intermédiaire, mettre à jour la barre séquentiellement
            for (int i = 1; i <= totalSteps; i++)
            {
                // Vérifier si l'animation a été annulée
                if (_animationCancelled)
                    break;
                    
                // Steps run one unit at a time in either direction, so a jump from 20 to 60 takes
                // 40 steps of 200 ms, about 8 seconds on the UI thread.
                int newValue = currentValue + (targetValue > currentValue ? i : -i);
                // The clamp keeps each step inside the bar's 0 to 100 range; the bar's own Minimum
                // and Maximum would reject anything outside it.
                _progressBar.Value = Math.Max(0, Math.Min(100, newValue));
                
                // Attendre pour voir la progression
                System.Threading.Thread.Sleep(delay);
                // DoEvents inside the loop keeps the window painting and can re-enter
                // UpdateProgress, which sets _animationCancelled so the running loop stops at its
                // next check.
                System.Windows.Forms.Application.DoEvents();
            }
            
            // Valeur finale
            _progressBar.Value = targetValue;
            _isAnimating = false;
        }

        /// <summary>
        /// Affiche l'écran de démarrage (méthode statique)
        /// </summary>
        public static void ShowSplash()
        {
            // Only one splash is shown; further calls do nothing until CloseSplash clears the
            // instance.
            if (_instance == null)
            {
                Trace.WriteLine("SplashScreen: Début du splash screen");
                
                _instance = new SplashScreen();
                _instance.Show();
                _instance.Refresh();

                // The window is painted at once, before the caller goes on with work on the same
                // thread.
                System.Windows.Forms.Application.DoEvents();
            }
        }
        
        /// <summary>
        /// Obtient un message traduit pour les étapes de démarrage
        /// </summary>
        private static string GetTranslatedMessage(string messageCode)
        {
            // Obtenir le code de langue actuel (ex: "fr", "en")
            string languageCode = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
            
            Dictionary<string, string> translations = null;
            
            // Choisir le dictionnaire approprié en fonction de la langue
            if (languageCode == "fr")
                translations = _translationsFr;
            else
                translations = _translationsEn; // Par défaut anglais
                
            // Renvoyer la traduction ou le code original si non trouvé
            string value;
            if (translations != null && translations.TryGetValue(messageCode, out value))
                return value;
            // An unknown code is returned unchanged, so the raw key appears on screen rather than
            // an empty label.
            return messageCode;
        }

        /// <summary>
        /// Dictionnaire de traduction pour les messages du splash screen (anglais)
        /// </summary>
        private static Dictionary<string, string> _translationsEn = new Dictionary<string, string>
        {
            { "Step_Initialization", "Initialization..." },
            { "Step_ConfiguringLanguages", "Configuring languages..." },
            { "Step_ConfiguringLogs", "Configuring logs..." },
            { "Step_StartingWebServices", "Starting web services..." },
            { "Step_LoadingConfigurations", "Loading configurations..." },
            { "Step_ReadingBoardInfo", "Reading board information..." },
            { "Step_ReadingStateInfo", "Reading state information..." },
            { "Step_ConfiguringTranslations", "Configuring translations..." },
            { "Step_LoadingConfigTemplates", "Loading configuration templates..." },
            { "Step_InitializingComponents", "Initializing components..." },
            { "Step_ConfiguringSettings", "Configuring settings..." },
            { "Step_InitializingCommunication", "Initializing communication..." },
            { "Step_Finalizing", "Finalizing..." },
            { "Step_Ready", "Ready!" },
            { "Step_Loading", "Loading..." }
        };

        /// <summary>
        /// Dictionnaire de traduction pour les messages du splash screen (français)
        /// </summary>
        private static Dictionary<string, string> _translationsFr = new Dictionary<string, string>
        {
            { "Step_Initialization", "Initialisation..." },
            { "Step_ConfiguringLanguages", "Configuration des langues..." },
            { "Step_ConfiguringLogs", "Configuration des logs..." },
            { "Step_StartingWebServices", "Démarrage des services web..." },
            { "Step_LoadingConfigurations", "Chargement des configurations..." },
            { "Step_ReadingBoardInfo", "Lecture des informations des cartes..." },
            { "Step_ReadingStateInfo", "Lecture des informations d'état..." },
            { "Step_ConfiguringTranslations", "Configuration des traductions..." },
            { "Step_LoadingConfigTemplates", "Chargement des modèles de configuration..." },
            { "Step_InitializingComponents", "Initialisation des composants..." },
            { "Step_ConfiguringSettings", "Configuration des paramètres..." },
            { "Step_InitializingCommunication", "Initialisation de la communication..." },
            { "Step_Finalizing", "Finalisation..." },
            { "Step_Ready", "Prêt !" },
            { "Step_Loading", "Chargement en cours..." }
        };

        /// <summary>
        /// Met à jour la progression du splash screen de manière thread-safe
        /// </summary>
        /// <param name="value">Valeur de progression (0-100)</param>
        /// <param name="message">Message à afficher (optionnel)</param>
        public static void UpdateProgressSafe(int value, string message = null)
        {
            // Calls made before ShowSplash or after CloseSplash do nothing.
            if (_instance != null && !_instance.IsDisposed)
            {
                // This reads the bar value before any update, so the trace shows where the move
                // starts.
                Trace.WriteLine(String.Format("updateProgress: de {0}% à {1}% - {2}", _instance._progressBar.Value, value, message ?? "Sans message"));

                string displayMessage = message;
                
                // Si le message est un code de traduction, le traduire
                if (!string.IsNullOrEmpty(message) && message.StartsWith("Step_"))
                {
                    displayMessage = GetTranslatedMessage(message);
                }
                
                _instance.UpdateProgress(value, displayMessage);
            }
        }

        /// <summary>
        /// Ferme l'écran de démarrage avec une animation
        /// </summary>
        public static void CloseSplash()
        {
            if (_instance != null && !_instance.IsDisposed)
            {
                try
                {
                    Trace.WriteLine($"SplashScreen: Fin du splash screen");
                    _instance.CloseWithAnimation();
                }
                catch
                {
                    // Ignorer les erreurs lors de la fermeture
                }
                finally
                {
                    // The instance is cleared even when closing throws, so a later ShowSplash
                    // creates a new window rather than reusing a broken one.
                    _instance = null;
                }
            }
        }

        /// <summary>
        /// Ferme l'écran de démarrage avec une animation
        /// </summary>
        public void CloseWithAnimation()
        {
            // S'assurer que la progressBar est à 100% avec animation
            UpdateProgress(100, GetTranslatedMessage("Step_Ready"));
            
            // Attendre un court instant avant de fermer
            System.Threading.Thread.Sleep(200);
            
            // Animer la fermeture en réduisant l'opacité
            for (int i = 0; i < 10; i++)
            {
                // Opacity goes 1.0, 0.9 down to 0.1 in ten 30 ms steps, about 300 ms, and never
                // reaches 0 before Close.
                Opacity = 1.0 - (i * 0.1);
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(30);
            }
            
            // Fermeture du formulaire
            this.Close();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Dégradé horizontal du bleu vif au bleu foncé
            using (LinearGradientBrush brush = new LinearGradientBrush(
                new Point(0, 0), new Point(this.Width, 0),
                System.Drawing.Color.FromArgb(0, 92, 171),  // Bleu plus vif à gauche
                System.Drawing.Color.FromArgb(0, 36, 77)))  // Bleu plus foncé à droite
            {
                // The brush runs from x = 0 to the form width, so the colour changes from left to
                // right only.
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Permettre le déplacement du formulaire sans bordure
            if (m.Msg == 0x84) // WM_NCHITTEST
            {
                // The default handler must run first so m.Result holds the real hit-test result
                // before it is replaced.
                base.WndProc(ref m);
                if ((int)m.Result == 0x1) // HTCLIENT
                {
                    // Reporting the client area as the caption makes Windows drag the borderless
                    // window when the user presses the mouse on it.
                    m.Result = (IntPtr)0x2; // HTCAPTION
                    return;
                }
                // Other hit-test results, such as the edges, are kept as the default handler set
                // them.
                return;
            }
            base.WndProc(ref m);
        }

        #region Resource cleanup
        /// <summary>
        /// The fonts are disposed here rather than in Dispose, so they are released as soon as the
        /// form closes.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Libérer les polices chargées
            if (_gothamFont != null)
            {
                _gothamFont.Dispose();
                _gothamFont = null;
            }
            
            if (_customFonts != null)
            {
                // The collection is disposed after the font taken from it.
                _customFonts.Dispose();
                _customFonts = null;
            }
            
            base.OnFormClosed(e);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 250);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Avelour";
            this.TopMost = true;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
