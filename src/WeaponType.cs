/// <summary>
/// Hitscan weapons hit instantly along a ray; Projectile weapons use the projectile fields of
/// WeaponData instead.
/// </summary>
public enum WeaponType
{
    Hitscan,
    Projectile
}
