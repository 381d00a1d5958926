/// <summary>
/// Store groupings. Levels_Stage.Default is the level stage the store counts as the default map:
/// promos with a level threshold apply there, and on any other map they are offered at once.
/// </summary>
public static class StoreCategory
{
    public static class Levels_Stage
    {
        public const UserData.LevelStage Default = UserData.LevelStage.Normal;
    }
}
