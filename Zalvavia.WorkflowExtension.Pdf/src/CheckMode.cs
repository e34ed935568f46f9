/*
 * Bit flags, combinable with |, for permission restrictions, encryption, an owner password and a
 * document that cannot open.
 */
namespace Zalvavia.Workflow.Extension.Pdf;

[Flags]
public enum CheckMode
{
    notset = 0,
    no_print = 1,
    no_modify_content = 2,
    no_copy_content = 4,
    no_commenting = 8,
    no_accessibility = 16,
    no_field_fill_and_sign = 32,
    no_assembly = 64,
    encrypted = 128,
    owner_password = 256,
    cannot_open = (1 << 12),
}
