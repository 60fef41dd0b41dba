/// <summary>
/// Lists the kinds of world area (gathering, farming, building, removal and day or night guard
/// posts by weapon), stored in one byte each.
/// </summary>
public enum AreaType : byte {
    None = 0,
    Forestry = 1,
    WheatFarm = 2,
    FlaxFarm = 3,
    Mine = 4,
    BuildArea = 5,
    DestroyArea = 6,
    BerryFarm = 7,
    GuardDaySlinger = 8,
    GuardDayBow = 9,
    GuardDayCrossbow = 10,
    GuardDayMatchlock = 11,
    GuardNightSlinger = 12,
    GuardNightBow = 13,
    GuardNightCrossbow = 14,
    GuardNightMatchlock = 15,
    AlkanetFarm = 16,
    HollyhockFarm = 17,
    WolfsbaneFarm = 18
}
