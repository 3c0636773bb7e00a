/*
 * Holds the configuration of one board as filled by the JSON parser: its peripherals, its daughter
 * board entries, a firmware string and a default mask that stays 0xFFFF unless set. getInputs
 * gathers the inputs of the peripherals that carry I/O information. The two getTranslatedName
 * overloads build translated names through the shared static DefaultTranslationManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.config;

namespace com.zalrenex.wijilib.config
{
    public class BoardInfos : Infos, IBoardInfos
    {
        /// <summary>
        /// Shared by every instance; while it is null, getTranslatedName() returns the base result
        /// and builds no translation.
        /// </summary>
        public static TranslationManager DefaultTranslationManager = null;
        protected IBoardPeriph[] _periphs = null;
        protected IBoardDaughterInfos[] _daughterBoards = null;
        protected String _firmwareSpecific = null;
        protected int _defaultMask = 0xFFFF;

        public BoardInfos(String name) : base(name)
        {
        }

        public void setPeripherals(IBoardPeriph[] value)
        {
            _periphs = value;
        }

        public void setDaughterBoardsInfos(IBoardDaughterInfos[] value)
        {
            _daughterBoards = value;
        }

        public void setDefaultMask(int mask)
        {
            _defaultMask = mask;
        }


        public int getDefaultMask() { return _defaultMask; }

        public IBoardDaughterInfos[] getDaughterBoardsInfos()
        {
            return _daughterBoards;
        }


        public IBoardPeriph[] getPeripherals()
        {
            return _periphs;
        }

        public String[] getInputs(Boolean externals)
        {
            List<String> result = new List<String>();
            // Peripherals that are null or have no I/O information are skipped, so a board whose
            // peripherals have no I/O returns an empty array; inputs keep peripheral order.
            for (int i = 0; i < _periphs.Length; i++)
            {
                IBoardPeriph p = _periphs[i];
                if (p == null) continue;
                IInOutInfos io = _periphs[i].getInOutInfos();
                if (io == null) continue;
                result.AddRange(_periphs[i].getInOutInfos().getInputs(externals));
            }
            return result.ToArray();
        }

        public override TranslatedValue<string> getTranslatedName()
        {
            // The translated value is built once and cached in _translated, and later calls reuse
            // it even if DefaultTranslationManager has changed since.
            if (_translated != null) return base.getTranslatedName();
            if (DefaultTranslationManager == null) return base.getTranslatedName();
            _translated = new TranslatedValue<string>(name(), wijilib.configobjects.Properties.Resources.name_tr, DefaultTranslationManager);
            return base.getTranslatedName();
        }


        public TranslatedValue<int> getTranslatedName(int periph)
        {
            //
            // les barrettes ont un id consistant en un entier de 1 à 4 en fonction de leur slot sur la carte
            // le périph a un code qui contient son ID de barrette dans les chiffres après 100
            // Il faut donc soustraire les code >100 pour obtenir le nom local du périph
            //
            periph -= (periph / 100) * 100;
            // After the subtraction, code 305 becomes 5 (305 - 3*100). The resource key is then
            // the board name placed between the board and peripheral resource prefixes.
            return new TranslatedValue<int>(periph, wijilib.configobjects.Properties.Resources.board_tr + name() + wijilib.configobjects.Properties.Resources.peripheral_tr, DefaultTranslationManager);
        }

        public String getFirmwareSpecific()
        {
            return _firmwareSpecific;
        }


        public void setFirmwareSpecific(String specificFirmware)
        {
            _firmwareSpecific = specificFirmware;
        }

    }
}
