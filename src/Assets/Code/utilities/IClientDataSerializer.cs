// A manager whose client data SerializationManager saves and restores under its tag.
public interface IClientDataSerializer
{
	string ClientDataTag();
	object SerializeClientData();
	void DeserializeClientData();
}
