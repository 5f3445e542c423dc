/*
 * Assembly options are numbered from 1, so the default value 0 matches no member.
 */
namespace seldelio.sm3.productionmode
{
    public enum HardwareAssemblyOption
    {
        ASSEMBLY_OPTION_SM3 = 1,
        ASSEMBLY_OPTION_SCM155 = 2
    }
}
