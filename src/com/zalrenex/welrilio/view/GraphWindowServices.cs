using System;
using System.Collections.Generic;
using System.Linq;

using com.zalrenex.units;

namespace com.zalrenex.welrilio.view
{
    public class GraphWindowServices
    {
        /// <summary>
        /// Chart window looked up by id at construction. The services read it live on each call.
        /// </summary>
        private readonly CGraphWindow _graph;

        public GraphWindowServices(string graphId)
        {
            _graph = ControllerServices.getInstance().GetGraphWindow(graphId);
        }

        public bool GetProviderVisibilityById(int providerId)
        {
            var visibility = _graph.GraphInfos.Find(a => a.DataProviderIndex == providerId).isVisible;
            return visibility != false;
        }

        /// <summary>
        /// Retourne la date de début de la plage de dates affichée sur le graphique ou null si il n'y en a pas.
        /// </summary>
        public DateTime? GetDateRangeFrom()
        {
            // Falls back to the global range when the user has not narrowed the view.
            return _graph.GraphGeneral.from ?? GetGlobalRangeStartDate();
        }

        /// <summary>
        /// Retourne la date de fin de la plage de dates affichée sur le graphique ou null si il n'y en a pas.
        /// </summary>
        public DateTime? GetDateRangeTo()
        {
            return _graph.GraphGeneral.to ?? GetGlobalRangeEndDate();
        }

        /// <summary>
        /// Retourne la date de fin de la plage de dates globale d'affichage du graphique ou null si il n'y en a pas.
        /// Le début de plage peut avoir été modifié par l'utilisateur.
        /// </summary>
        public DateTime? GetGlobalRangeEndDate()
        {
            return _graph.GraphGeneral.endDateRange;
        }

        /// <summary>
        /// Retourne la date de début de la plage de dates globale d'affichage du graphique ou null si il n'y en a pas.
        /// La fin de plage peut avoir été modifié par l'utilisateur.
        /// </summary>
        public DateTime? GetGlobalRangeStartDate()
        {
            return _graph.GraphGeneral.startDateRange;
        }

        /// <summary>
        /// Retourne l'id de la plage de date actuellement affichée sur le graphique ou null si aucune plage n'est sélectionnée ou si la plage affichée n'est pas contenue dans celles disponibles
        /// </summary>
        public string GetDateRangeSelectedId()
        {
            return _graph.GraphGeneral.dateRangeSelectedId;
        }

        /// <summary>
        /// Retourne la liste des fournisseurs de données unitaires utilisés par le graphique
        /// </summary>
        public List<IOneDataProvider> GetOneDataProviders()
        {
            var result = new List<IOneDataProvider>();
            for (var i = 0; i < _graph.DataProviders.Count; i++)
                result.Add(_graph.DataProviders[i].getOneDataProviders()[0]);
            return result;
        }

        /// <summary>
        /// Retourne la liste des fournisseurs de données unitaires utilisés par le graphique et effectivement visibles
        /// </summary>
        public List<IOneDataProvider> GetVisiblesOneDataProviders()
        {
            var result = new List<IOneDataProvider>();
            for (var i = 0; i < _graph.GraphInfos.Count; i++)
            {
                // A null visibility counts as visible.
                if (_graph.GraphInfos[i].isVisible == null || _graph.GraphInfos[i].isVisible == true)
                    result.Add(_graph.DataProviders[_graph.GraphInfos[i].DataProviderIndex].getOneDataProviders()[0]);
            }
            return result;
        }

        /// <summary>
        /// Retourne la liste des données pour lesquelles le graphique peut être exporté
        /// </summary>
        public Dictionary<string, Doublet<CombinedDataProvider, IOneDataProvider[]>> GetExportData()
        {
            return _graph.ExportProviders;
        }

        /// <summary>
        /// Retourne la liste des données visibles pour lesquelles le graphique peut être exporté
        /// </summary>
        public List<IOneDataProvider> GetExportVisibleData()
        {
            var result = new List<IOneDataProvider>();
            for (var i = 0; i < _graph.GraphInfos.Count; i++)
            {
                if (_graph.GraphInfos[i].isVisible == null || _graph.GraphInfos[i].isVisible == true)
                {
                    var device = _graph.GraphInfos[i].device;
                    var dataProvider = _graph.DataProviders[_graph.GraphInfos[i].DataProviderIndex];
                    // Throws KeyNotFoundException when the series' device has no export entry (a
                    // null device has the empty key).
                    var exportProviders = _graph.ExportProviders[device ?? string.Empty].Value;
                    for (var j = 0; j < exportProviders.Length; j++)
                        if (exportProviders[j].getDataTypeProbe() == dataProvider.getDataTypesProbes()[0])
                            result.Add(exportProviders[j]);
                }
            }
            return result;
        }

        /// <summary>
        /// Retourne le type de données pour lesquelles le graphique peut être exporté
        /// 
        /// 1 = Configuration personalisée
        /// 2 = Mois en cours
        /// 3 = Jours en cours
        /// 4 = Plage de dates quelconque
        /// 
        /// </summary>
        public int GetExportDateType()
        {
            switch (this.GetDateRangeSelectedId())
            {
                case "f2530775-af1f-4727-8a47-775a7e47f9f7":
                    return 0;
                case "a611e0d0-2c04-460b-8051-776db65c3ed4":
                    return 1;
                case "59ae0850-4d86-4473-9491-684368583161":
                    return 2;
                case "c19d232b-ed92-40e1-889d-f4902c39c9b5":
                    return 3;
                case "5fd432b0-2dab-4faf-8e0a-923c3cae63cb":
                    // Both dates are assumed to be set. The range counts as a single day when "to"
                    // plus 2 ms is exactly one day after "from".
                    var from = GetDateRangeFrom().Value;
                    var to = GetDateRangeTo().Value.AddMilliseconds(2);
                    if (from == to.AddDays(-1))
                        return 3;
                    return 4;
            }
            return 0;
        }
    }
}
