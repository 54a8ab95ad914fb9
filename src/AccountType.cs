/*
 * Kinds of account that account searches report and the picker lists by name.
 */
namespace Seagull.Security
{
    internal enum AccountType
    {
        User,
        Group,
        Computer
    }
}
