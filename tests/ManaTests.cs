using UnityEngine;
using Xunit;

// Mana charge carried through mana pipes in a running new game: the pieces are laid with the
// BlockManager calls the build cursor makes, and frames run as the start runs them.
[Collection("Game")]
public class ManaTests
{
    static BlockManager bm => BlockManager.Instance;

    // A diffuser sends its charged crystal along a mana pipe to a forge, whose mana power the charge
    // fills so enchanted iron is made; the depleted crystal goes on to a recharger and comes out
    // charged again.
    [Fact]
    public void ChargeReachesAConsumerAndTheDepletedCrystalIsRecharged()
    {
        TestWorld.NewGame();
        Building diffuser = TestWorld.Place(BuildingType.Diffuser, 3, 0);
        Building forge = TestWorld.Place(BuildingType.EnchantedForge, 3, 4);
        Building recharger = TestWorld.Place(BuildingType.Recharger, 3, 8);
        GridPos p = diffuser.block.Position;
        for (int dz = 0; dz <= 8; dz++)
            bm.CreateStructure(StructureType.ManaPipe, new GridPos(p.x, GridPos.manaLayer, p.z + dz)).AddPipeDir(dz > 0 ? MoveDir.S : MoveDir.None, dz < 8 ? MoveDir.N : MoveDir.None);
        var send = (ManaConnector)bm.CreateStructure(StructureType.ManaConsumer, new GridPos(p.x, GridPos.manaLayer, p.z));
        var charge = (ManaConnector)bm.CreateStructure(StructureType.ManaConsumer, new GridPos(p.x, GridPos.manaLayer, p.z + 4));
        var receive = (ManaConnector)bm.CreateStructure(StructureType.ManaConsumer, new GridPos(p.x, GridPos.manaLayer, p.z + 8));
        bm.ProcessMetadataQueue();
        send.accessType.ChangeValue(AccessType.Out);
        Assert.Same(forge, charge.parentChargeTarget);
        Assert.Same(recharger, receive.parentRecevier);
        forge.SetActiveRecipe(RecipeType.MakeEnchantedIron);
        TestWorld.Give(forge, ItemType.IronPlate, 1);
        TestWorld.Give(forge, ItemType.PurifiedMana, 1);
        Assert.Equal(ProductionState.PowerStarved, forge.currentlyAssignedRecipes[0].productionState);
        TestWorld.Give(recharger, ItemType.Mana, 1);
        TestWorld.Give(diffuser, ItemType.PurifiedMana, 1);

        float scale = Time.timeScale;
        Time.timeScale = 5f;
        try
        {
            TestWorld.Frames(300);
        }
        finally
        {
            Time.timeScale = scale;
        }
        Assert.Equal(0, diffuser.inventory.Count(ItemType.PurifiedMana));
        Assert.Equal(1, forge.inventory.Count(ItemType.EnchantedIronPlate));
        Assert.Equal(0f, forge.progressValueManaPower.currentValue);
        Assert.Empty(AgentManager.Instance.manaPipeItemPool.inUseObjects);
        Assert.Equal(1, recharger.inventory.Count(ItemType.PurifiedMana));
    }
}
