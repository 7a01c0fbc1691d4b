/*
 * Stand-in for the Raspberry Pi's VideoCore host library (libbcm_host), which these machines lack.
 * Game.Run calls bcm_host_init() before Initialize; with no VideoCore to set up, it does nothing.
 * VELVOLIA.csproj compiles this into libbcm_host.so beside every program that uses VELVOLIA.
 */
void bcm_host_init(void)
{
}
