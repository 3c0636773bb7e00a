using System;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Classe de message pour la configuration remote (sur le modèle up-config)
    /// </summary>
    public class RemoteConfigMessage
    {
        /// <summary>
        /// Type de message
        /// </summary>
        public RemoteConfigMessageType Type { get; set; }

        /// <summary>
        /// Niveau de vérification
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Indique s'il s'agit d'un message de connexion
        /// </summary>
        public bool IsConnection { get; set; }

        /// <summary>
        /// Message à afficher
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Action à effectuer (optionnelle)
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Action supplémentaire (optionnelle)
        /// </summary>
        public string ExtraAction { get; set; }

        /// <summary>
        /// Indique si le message a été validé
        /// </summary>
        public bool Validated { get; set; }

        /// <summary>
        /// Indique si le message peut être validé manuellement
        /// </summary>
        public bool CanValidate { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public RemoteConfigMessage(RemoteConfigMessageType type, int level, bool isConnection, string message, string action = null, string extraAction = null)
        {
            Type = type;
            Level = level;
            IsConnection = isConnection;
            Message = message;
            Action = action;
            ExtraAction = extraAction;
            // A level of 4 or more makes the message manually validatable and marks it as already
            // validated.
            CanValidate = level >= 4;
            // Below level 4, Validated stays false until a caller sets it.
            if (level >= 4)
            {
                Validated = true;
            }
        }
    }
}
