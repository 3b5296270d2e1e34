using System;
using System.Collections.Generic;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace TALDANIA.ViewModel
{
	/// <summary>
	/// The common service locator over SimpleIoc.Default, which in MvvmLightLibsStd10 does not
	/// implement IServiceLocator itself.
	/// </summary>
	public class SimpleIocServiceLocator : ServiceLocatorImplBase
	{
		protected override object DoGetInstance(Type serviceType, string key)
		{
			return SimpleIoc.Default.GetInstance(serviceType, key);
		}

		protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
		{
			return SimpleIoc.Default.GetAllInstances(serviceType);
		}
	}
}
