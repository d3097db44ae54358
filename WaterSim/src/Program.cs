/*
 * Entry point that runs the single WaterCore game and disposes it once Run returns.
 */
namespace WaterSim
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (WaterCore lWater = WaterCore.Instance)
            {
                lWater.Run();
            }
        }
    }
}
