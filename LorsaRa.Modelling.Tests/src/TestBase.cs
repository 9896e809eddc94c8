/*
 * Gives each test a fresh environment. Before every test it registers the Common, Math and
 * Modelling resource managers with ResourceValue<string> and installs a new NavigationService as
 * the current one. After every test it clears that current service.
 */
using System;

using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Common.MVVM;
using LorsaRa.Math;
using LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Tests
{
	/// <summary>
	/// Test base for viewer tests
	/// </summary>
	[TestClass]
    public class TestBase
    {
		/// <summary>
		/// Initialize
		/// </summary>
		[TestInitialize]
        public void Initialize()
        {
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Math.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);

            //Mock navigation service
            NavigationService navigationService = new NavigationService();
            // The mock reports every key as not pressed.
            navigationService.IsKeyDownImplementation = (key) => { return false; };
            // Clearing before InitCurent removes any service that is still current from earlier
            // use, before the new one is installed.
            NavigationService.ClearCurrent();
            NavigationService.InitCurent(navigationService);
        }

		/// <summary>
		/// Clear
		/// </summary>
		[TestCleanup]
        public void Clear()
        {
            NavigationService.ClearCurrent();
        }
    }
}
