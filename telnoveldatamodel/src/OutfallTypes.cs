/*
 * Enumerations of outfall kinds and of item kinds; OutfallObjectType picks which names
 * Scenario.GetNewItemName checks.
 */
namespace telnovel.datamodel
{
    public enum OutfallType
    {
        Flat,
        Rod
    }

    public enum OutfallObjectType
    {
        Outfall,
        Riser,
        Nozzle
    }
}
