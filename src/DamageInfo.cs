/*
 * Carries one hit's damage, attacker client id and headshot flag over the network; the three
 * fields are written and read in the same fixed order.
 */
using Unity.Netcode;

public struct DamageInfo : INetworkSerializable
{
    public int Damage;
    public ulong AttackerClientId;
    public bool IsHeadshot;

    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref Damage);
        serializer.SerializeValue(ref AttackerClientId);
        serializer.SerializeValue(ref IsHeadshot);
    }
}
