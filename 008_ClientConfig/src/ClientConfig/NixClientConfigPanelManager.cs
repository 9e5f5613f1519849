/*
 * The panel manager of the Unix agent configurations (AIX, HP-UX, Solaris, Linux thin client). It
 * replaces the Windows data objects with the platform's configuration-settings, CBA and inventory
 * objects plus the shared distribution/patch, inventory and connectivity agent settings.
 */
using System.Collections;

namespace ClientConfig
{
	/// <summary>
	/// The constructor builds no data objects, so the three properties stay null until
	/// InitializeDataObjects has run.
	/// </summary>
	public class NixClientConfigPanelManager : ClientCfgPanelManager
	{
		private NixConfigurationSettingsDataObject _nixConfigSettingsObject = null;
		private NixCBADataObject _nixCBADataObject = null;
		private NixInventoryDataObject _nixInventoryDataObject = null;

		public NixClientConfigPanelManager() : base()
		{
		}

		public NixConfigurationSettingsDataObject NixConfigSettingsObject
		{
			get { return _nixConfigSettingsObject; }
			set { _nixConfigSettingsObject = value; }
		}

		public NixCBADataObject NixCBADataObject
		{
			get { return _nixCBADataObject; }
			set { _nixCBADataObject = value; }
		}

		public NixInventoryDataObject NixInventoryDataObject
		{
			get { return _nixInventoryDataObject; }
			set { _nixInventoryDataObject = value; }
		}

		/// <summary>Builds the data objects for EConfig.OSType, which the subclass sets first.</summary>
		protected void InitializeDataObjects()
		{
			// Only AIX, HPUX, Solaris and LinuxEmbedded get their own objects; every other OSType,
			// Linux included, falls to the generic Nix objects in the default case.
			switch (EConfig.OSType)
			{
				case OSType.AIX:
					_nixConfigSettingsObject = new AIXConfigurationSettingsDataObject();
					_nixCBADataObject = new AIXCbaDataObject();
					_nixInventoryDataObject = new AIXInventoryDataObject();
					break;
				case OSType.HPUX:
					_nixConfigSettingsObject = new HPUXConfigurationSettingsDataObject();
					_nixCBADataObject = new HPUXCbaDataObject();
					_nixInventoryDataObject = new HPUXInventoryDataObject();
					break;
				case OSType.Solaris:
					_nixConfigSettingsObject = new SolarisConfigurationSettingsDataObject();
					_nixCBADataObject = new SolarisCbaDataObject();
					_nixInventoryDataObject = new SolarisInventoryDataObject();
					break;
				case OSType.LinuxEmbedded:
					_nixConfigSettingsObject = new LinuxEmbeddedConfigurationSettingsDataObject();
					// LinuxEmbedded has no CBA object of its own, so NixCBADataObject stays null
					// for it, even though the list below gets a LinuxCbaDataObject in that place.
					_nixCBADataObject = null;
					_nixInventoryDataObject = new LinuxInventoryDataObject();
					break;
				default:
					_nixConfigSettingsObject = new NixConfigurationSettingsDataObject();
					_nixCBADataObject = new NixCBADataObject();
					_nixInventoryDataObject = new NixInventoryDataObject();
					break;
			}
			// For every OSType the list holds six objects in this order: settings, CBA, inventory,
			// then the base class's distribution/patch, inventory-settings and connectivity
			// objects.
			ArrayList objects = new ArrayList();
			objects.Add(_nixConfigSettingsObject);
			if (_nixCBADataObject != null)
				objects.Add(_nixCBADataObject);
			else
				objects.Add(new LinuxCbaDataObject());
			objects.Add(_nixInventoryDataObject);
			objects.Add(distAndPatchDataObject);
			objects.Add(inventorySettingsDataObject);
			objects.Add(clientConnectivityDataObject);
			_dataObjects = (ClientConfigDataObject[])objects.ToArray(typeof(ClientConfigDataObject));
			// Each object is given this manager and EConfig.OSType, so the subclass must set the
			// OS type before calling this method.
			foreach (ClientConfigDataObject d in _dataObjects)
			{
				d.Pm = this;
				d.osType = EConfig.OSType;
			}
		}

		/// <summary>
		/// Loading is left wholly to the base class; nothing is added here for the Unix data
		/// objects.
		/// </summary>
		public override bool OnLoad(Hashtable hashTable)
		{
			return base.OnLoad(hashTable);
		}
	}
}
