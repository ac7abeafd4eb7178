/*
 * Base for world objects drawn from one model. A world matrix gives the position, XZ position and
 * forward direction, while a separate model matrix is what every draw call hands to the model.
 * With no model, nothing is drawn. Deletion moves from None to WantDelete, which queues the object
 * in the building manager's update list, and then to Deleted, which removes it from that list. A
 * nonzero unique ID stays registered with the object manager until Delete. Inventory helpers
 * measure free space against a maximum weight that subclasses can override.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse;

public abstract class BasicModelObject : MultiTileObject
{
    /// <summary>
    /// Rotates by -90 degrees about X, then by 180 degrees about Y, since XNA applies the left
    /// factor of a product first.
    /// </summary>
    public static Matrix FBXToModelSpaceTransform = Matrix.CreateRotationX(-(float)Math.PI / 2f) *
                                                    Matrix.CreateRotationY((float)Math.PI);

    /// <summary>
    /// Position, PosXZ and Forward are read from this matrix.
    /// </summary>
    protected Matrix _world;
    /// <summary>
    /// Draw, DrawAsTransparent and DrawForShadowMap pass this matrix to the model, not _world.
    /// </summary>
    protected Matrix _modelWorld;

    protected DeletionState _deleted;

    /// <summary>
    /// Zero means no ID, so nothing is registered or unregistered for it.
    /// </summary>
    protected int _uniqueID;

    public bool SpawnedByCheatMenu;

    public abstract void SetCommunity(Community community);

    public static void LoadBasicModelContent(GraphicsDevice graphicsDevice, ContentManager content)
    {
    }

    public static void UnloadBasicModelContent()
    {
    }

    public BasicModelObject()
    {
    }

    /// <summary>
    /// Only moves from None. Repeated calls don't queue the object twice, and an already
    /// deleted object isn't revived.
    /// </summary>
    public void MarkForDeletion()
    {
        if (_deleted == DeletionState.None)
        {
            _deleted = DeletionState.WantDelete;
            // Delete later takes the object back off this list.
            Session.Instance.BuildingManager.AddToObjectsThatNeedUpdating(this);
        }
    }

    public bool WantDelete => _deleted == DeletionState.WantDelete;

    public override bool Deleted => _deleted == DeletionState.Deleted;

    public override bool PropWantDelete()
    {
        return WantDelete;
    }

    public override int GetUniqueID()
    {
        return _uniqueID;
    }

    /// <summary>
    /// Unregisters the old ID before registering the new one, so the manager never holds both;
    /// changing 5 to 0 unregisters 5 and registers nothing.
    /// </summary>
    public override void SetUniqueID(int id)
    {
        if (_uniqueID != 0)
        {
            GameObjectManager.Instance.UnregisterUniqueID(_uniqueID, this);
        }

        _uniqueID = id;

        if (_uniqueID != 0)
        {
            GameObjectManager.Instance.RegisterUniqueID(id, this);
        }
    }

    public override void Init()
    {
        base.Init();

        // Values set before Init, such as ones restored by Reflect, get their ID registration and
        // pending-deletion queueing here.
        if (_uniqueID != 0)
        {
            GameObjectManager.Instance.RegisterUniqueID(_uniqueID, this);
        }
        if (_deleted == DeletionState.WantDelete)
        {
            Session.Instance.BuildingManager.AddToObjectsThatNeedUpdating(this);
        }
    }

    public override void Delete()
    {
        Session.Instance.BuildingManager.RemoveFromObjectsThatNeedUpdating(this);

        if (_uniqueID != 0)
        {
            GameObjectManager.Instance.UnregisterUniqueID(_uniqueID, this);
        }

        // Once the state is Deleted, MarkForDeletion no longer changes it.
        _deleted = DeletionState.Deleted;

        base.Delete();
    }

    public override void Reflect(Reflector reflector)
    {
        base.Reflect(reflector);

        reflector.Add(ref _deleted);
        reflector.Add(ref _uniqueID);
        reflector.AddAfter(ref SpawnedByCheatMenu, 228);
    }

    public override void BuildSubDisplayName(StringBuilder sb)
    {
        Community objOwner = GetCommunity();

        if (objOwner != null)
        {
            // An Intruders owner with one or no living non-zombie members adds no name.
            if (objOwner.CommunityType == CommunityType.Intruders && objOwner.GetLivingNonZombieMemberCount() <= 1)
                return;

            objOwner.BuildDisplayName(sb, true);
        }
    }

    public virtual float GetMaxInventoryWeight()
    {
        return 0;
    }

    public virtual float GetMaxInventoryWeightIncludingBackpack(Equipment includeBackpack)
    {
        return GetMaxInventoryWeight();
    }

    public virtual CantTransferReason CanTransferEquipmentAway(Equipment item)
    {
        return CantTransferReason.CanTransfer;
    }

    public virtual int GetReservedGoldAmount()
    {
        return 0;
    }

    public float GetAvailableInventorySpace()
    {
        EquipmentContainer container = GetInventory();

        if (container == null)
            return 0;

        // Can be negative when the contents weigh more than the maximum; a maximum of 50 with
        // contents of 35 leaves 15.
        return GetMaxInventoryWeight() - container.GetWeight();
    }

    public int GetAmountOfEquipmentThatCanBeStored(Equipment item)
    {
        // The cast truncates toward zero, so 15 free with an item weighing 4 gives 3.
        return (int)(GetAvailableInventorySpace() / item.GetWeight());
    }

    public bool HasInventorySpaceFor(float weight)
    {
        EquipmentContainer container = GetInventory();

        if (container == null)
            return false;

        // The test is inclusive, so an item that exactly fills the remaining space fits.
        return weight <= (GetMaxInventoryWeight() - container.GetWeight());
    }

    public virtual RenderTarget2D GetIcon()
    {
        return null;
    }

    public virtual BasicModelWrapper Model => null;

    public virtual Matrix World => _world;

    public virtual Matrix ModelWorld => _modelWorld;

    public override Vector3 Position => _world.Translation;

    public override Vector2 PosXZ => _world.Translation.ToXZ();

    public virtual Vector3 Forward => _world.Forward;

    public override void Draw(ref DrawParams drawParams)
    {
        BasicModelWrapper model = Model;

        if (model != null)
            model.Draw(ref drawParams, ref _modelWorld, null);
    }

    public override void DrawAsTransparent(ref DrawParams drawParams, Vector4 col)
    {
        BasicModelWrapper model = Model;

        if (model != null)
            model.DrawAsTransparent(ref drawParams, ref _modelWorld, null, col);
    }

    public override void DrawForShadowMap(GraphicsDevice graphicsDevice, Camera camera)
    {
        BasicModelWrapper model = Model;

        if (model != null)
            model.DrawModelForShadowMap(graphicsDevice, camera, ref _modelWorld);
    }
}
