/*
 * File request parameters for V3GetConfigAction. The name list comes from the constructor, either
 * a default list of five entries or a list the caller passes in. UseCrc32 is a single static flag,
 * so isUseCrc32 gives the same answer for every instance, and setting it affects all of them.
 */
using System;
using com.zalrenex.wijilib.actions.impl;
namespace com.zalrenex.wijilib.actions 
{
    public class V3GetConfig : GetFileBase {
                
        public static bool UseCrc32 = true;

        public static V3GetConfig instance = new V3GetConfig();
        public static V3GetConfig instanceFirstLoad = (V3GetConfig)new V3GetConfig()
            .setTag(j.ax(50101));
        
        /// <summary>
        /// Built with null, so getFileNames returns null for this instance.
        /// </summary>
        public static V3GetConfig instanceV2Simple = new V3GetConfig(null);

        override public Type getActionType() {
            return typeof(V3GetConfigAction);
        }

        override public IExtendedAction getNewAction() {
            return new V3GetConfigAction();
        }

        public V3GetConfig() {  // constructeur int n'est pas tjours v3
            // The last two entries are the same j.ax name passed through DEVUT.SysPath and
            // DEVUT.SysOffPath respectively.
            _filenames = new string[] { j.ax(50073), j.ax(50083), j.ax(50089), com.zalrenex.DEVUT.SysPath(j.ax(50103)), com.zalrenex.DEVUT.SysOffPath(j.ax(50103)) };
        }

        public V3GetConfig(string[] filenames) {  // v3 ou plus
            _filenames = filenames;
        }

        /// <summary>
        /// force à recalculer le crc
        /// </summary>
        public bool isUseCrc32 ()
        {
            return UseCrc32;
        }
    }
}
