/*
 * Pairs a command id with a credential target type and compares by value, so two instances with
 * equal fields match in hashed lookups. Because the properties are settable, a key must not be
 * changed after it is stored in a hashed collection.
 */
namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    using Common;
    using Gateways;

    public sealed class CredentialAccessStateKey
    {
        public CredentialAccessStateKey()
        {
        }

        public CredentialAccessStateKey(AccessCommandId commandId, CredentialTargetTypes targetType)
        {
            CommandId = commandId;
            TargetType = targetType;
        }

        public AccessCommandId CommandId { get; set; }

        public CredentialTargetTypes TargetType { get; set; }

        public override bool Equals(object obj)
        {
            return obj is CredentialAccessStateKey key &&
                   key.CommandId == CommandId &&
                   key.TargetType == TargetType;
        }

        public override int GetHashCode()
        {
            // The command hash is shifted 16 bits before the XOR, so swapping a command value and
            // a target value does not give the same hash.
            return (CommandId.GetHashCode() << 16) ^ TargetType.GetHashCode();
        }

        public override string ToString()
        {
            return $"Command: {CommandId}, target: {TargetType}";
        }
    }
}
