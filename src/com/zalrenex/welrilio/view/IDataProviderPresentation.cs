using System;
using System.Linq;
using com.zalrenex.binary;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config;
using Newtonsoft.Json;
using System.Security.Cryptography;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib.actions;
using System.Drawing.Imaging;
using com.zalrenex.iwindows;
using com.zalrenex.wijilib;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
	/// Classe de désérialisation d'objets selon Json simple.
	/// </summary>
	public abstract class IDataProviderPresentation
    {
        /// <summary>
        /// Cible associée au contenu.
        /// </summary>
        protected string _target;

        /// <summary>
        /// Retourne un objet .Net à l'aide du schéma en JSon.
        /// </summary>
        /// <param name="representation">Schéma JSon.</param>
        /// <returns>Retourne un objet .Net à l'aide du schéma en JSon.</returns>
        public static IDataProviderPresentation fromString(string representation)
        {
            if (string.IsNullOrEmpty(representation))
                return null;

            try
            {
                if (!hasOnlyKnownTypes(JToken.Parse(representation)))
                    return null;
                var jsonSettings = new JsonSerializerSettings();
                jsonSettings.TypeNameHandling = TypeNameHandling.Auto;
                return JsonConvert.DeserializeObject<IDataProviderPresentation>(representation, jsonSettings);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Verifie que les types cites dans le schéma appartiennent à cette bibliothèque.
        /// </summary>
        /// <param name="token">Schéma JSon lu.</param>
        /// <returns>True si oui, false sinon.</returns>
        private static bool hasOnlyKnownTypes(JToken token)
        {
            JContainer container = token as JContainer;
            if (container == null)
                return true;
            foreach (JProperty property in container.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                Type type = Type.GetType((string)property.Value, false);
                if (type == null || (type.Assembly != typeof(IDataProviderPresentation).Assembly && !typeof(IDataProviderPresentation).IsAssignableFrom(type)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Transforme un objet en JSon.
        /// </summary>
        /// <param name="obj">Objet à traduire.</param>
        /// <returns>Chaine contenant le schéma désérialiser.</returns>
        public static string toString(IDataProviderPresentation obj)
        {
            if (obj == null)
                return null;

            try
            {
                var jsonSettings = new JsonSerializerSettings();
                jsonSettings.TypeNameHandling = TypeNameHandling.Auto;
                return JsonConvert.SerializeObject(obj, typeof(object), jsonSettings);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Retourne la cible associée au contenu.
        /// </summary>
        /// <returns>Cible associée au contenu, ou null s'il n'y a pas.</returns>
        public string getTarget()
        {
            return _target;
        }

        /// <summary>
        /// Définit la cible associée au contenu.
        /// </summary>
        /// <param name="value">Cible associée au contenu.</param>
        public void setTarget(string value)
        {
            if (_target == null)
                _target = value;
        }
    }
}
