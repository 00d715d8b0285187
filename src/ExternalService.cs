/*
 * Holds one process-wide instance that wraps the plugin object given to CreateInstance and exposes
 * its application service, the plugin itself, a per-service temp folder and cached feature
 * statuses. GetInstance returns null until CreateInstance has run. DeleteInstance resets it, so a
 * later CreateInstance can build a fresh one.
 */
using Google.GData.Client;
using System;
using System.Collections.Generic;
using Cyrofen.GoldenGate.PluginCommon;
using System.IO;
using System.Windows;
using AppFramework;

namespace Cyrofen.GoldenGate.Share.Email
{
    /// <summary>
    /// This is a simple Singleton. Via this Singleton, you can check properties of parent-plugin and 
    /// invoke methods of parent-plugin
    /// </summary>
    public class ExternalService
    {
        private static ExternalService uniqueInstance;
        /// <summary>
        /// Typed as Object, but the constructor is its only writer and takes a MediaPluginBase, so
        /// the casts in ApplicationService and PluginService hold.
        /// </summary>
        private Object service;
        private IDictionary<string, ePASM_FEATURE_STATUS> featureMonitoring;

        private ExternalService(MediaPluginBase pluginBase)
        {
            this.service = pluginBase;
            featureMonitoring = new Dictionary<string, ePASM_FEATURE_STATUS>();
        }

        public static void CreateInstance(MediaPluginBase pluginBase)
        {
            // A second call while an instance exists trips Trace.Assert and keeps the first
            // instance.
            if (uniqueInstance == null)
                uniqueInstance = new ExternalService(pluginBase);
            else
                System.Diagnostics.Trace.Assert(false);
        }

        public static ExternalService GetInstance() 
        { 
            return uniqueInstance; 
        }

        public static void DeleteInstance() 
        { 
            uniqueInstance = null; 
        }

        /// <summary>
        /// Get Plugin Service
        /// </summary>
        public IAppService ApplicationService
        {
            get { return ((MediaPluginBase)service).AppService; }
        }


        public MediaPluginBase PluginService
        {
            get { return ((MediaPluginBase)service); }
        }


        public string TempPath
        {
            get
            {
                // GetTempPath ends with a separator, so a temp path of C:\Tmp\ and a service name
                // of X give C:\Tmp\Email\X\, trailing backslash included.
                return Path.GetTempPath() + @"Email\" + ApplicationService.AppServiceName + @"\";
            }
        }

        /// <summary>
        /// Get invalid, trail, release status of a specific feature
        /// </summary>
        public ePASM_FEATURE_STATUS QueryFeatureStatus(string featureID, bool refresh)
        {
            // The cast of -1 marks an unknown status, and it is the value cached when no PASM
            // service is available.
            ePASM_FEATURE_STATUS status = (ePASM_FEATURE_STATUS)(-1);

            // The first query for an ID always stores a result, so calls without refresh return
            // the cached value, even -1, without asking the service again.
            if (featureMonitoring.ContainsKey(featureID) == false)
            {
                if (ApplicationService.PASMService != null)
                {
                    ApplicationService.PASMService.FindFeatureStatus(featureID, out status);
                }
                featureMonitoring.Add(featureID, status);
            }
            else if (refresh)
            {
                ApplicationService.PASMService.FindFeatureStatus(featureID, out status);
                featureMonitoring[featureID] = status;
            }
           
            return featureMonitoring[featureID];

        }


    }
}
