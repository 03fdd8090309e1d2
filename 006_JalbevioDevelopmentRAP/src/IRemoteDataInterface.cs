namespace Jalbevio.Development.RAP
{
	public interface IRemoteDataInterface
	{
		string DataID
		{
			get;
		}

		uint DataIndex
		{
			get;
		}

		// Needs update is true if it hasn't been been refreshed
		// in this polling cycle
		bool NeedsUpdate
		{
			get;
		}

		RemoteDataDef DataDefinition
		{
			get;
		}

		string StringValue
		{
			get; set;
		}

		bool RelinkToRemoteDef();
		void Refresh();
		void RefreshLocal();
		void Update();
		void UpdateLocal();
	}
}
