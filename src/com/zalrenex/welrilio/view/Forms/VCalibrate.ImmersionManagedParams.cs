using System.Windows.Forms;
using ZedGraph;
using System.Runtime.CompilerServices;
using com.zalrenex.binary;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Class VCalibrate.
    /// Implémente la vue pour la fonction "Calibrer" du WG2.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    /// <seealso cref="com.zalrenex.welrilio.view.Forms.IVCalibrate" />
    /// <seealso cref="com.zalrenex.welrilio.controleur.expertMode.IExpertChangeListener" />
    public partial class VCalibrate : UserControl, IVCalibrate, IExpertChangeListener
    {
        // Liste des paramètres "IMMERSION_MANAGED_PARAMS"
        private static readonly string[] IMMERSION_MANAGED_PARAMS = { "Start", "ZoneExclusion", "RemonteeZoneMorte", "ZoneMorteMaxi", "scaleAuto"};
    }
}
