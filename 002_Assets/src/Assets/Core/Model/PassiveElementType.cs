// Flags as PassiveElements stores them: 0b1 void, 0b10 material; values >= PassiveMaterial are solid.
public enum PassiveElementType : byte
{
    None = 0,
    PassiveVoid = 1,
    PassiveMaterial = 2,
    BlockVoid = 2
}
