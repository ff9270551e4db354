/// <summary>
/// Serializable base for saved pause and camera state. InitDefaultTerrainGenData sets up an empty
/// primary biome with index -1, initializes default item generation data, and turns off terrain
/// purchases.
/// </summary>
[System.Serializable]
public class GameSaveFile
{
	public bool isPaused;
	public TransformData cameraTransform;
	public float cameraElevation;
	public float cameraZoom;
	public float cameraRotation;

	protected GameManager gm => GameManager.Instance;
	protected BlockManager bm => BlockManager.Instance;


    protected void InitDefaultTerrainGenData()
	{
		Biome biome = new Biome();
		biome.isEmpty = true;
		biome.genFunction = bm.GetStackEmpty();
        biome.genFunction.CacheCalculations();
		bm.optionalPrimaryBiome = biome;
		bm.primaryBiomeIndex = -1;
		bm.InitializeDefaultItemGenData();
		gm.allowTerrainPurchases = false;
	}
}
