namespace ZALVATIA
{
	// A UI element that draws from an atlas and can let go of its atlas materials and textures
	// when the front end unloads its atlases.
	public interface IAtlas
	{
		void ReleaseAtlasReferences();
	}
}
