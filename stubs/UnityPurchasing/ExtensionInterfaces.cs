// Stand-in for Unity IAP (UnityEngine.Purchasing.Extension): the base kinds of purchasing modules, store settings and store extensions.
namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}

	public interface IStoreConfiguration
	{
	}

	public interface IStoreExtension
	{
	}
}
