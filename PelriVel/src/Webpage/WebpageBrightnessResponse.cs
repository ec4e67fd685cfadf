/*
 * Immutable brightness report: the number of levels, the current level and a value named Ms, all
 * stored without range checks.
 */
namespace PelriVel.Webpage
{
    public sealed class WebpageBrightnessResponse
    {
        public WebpageBrightnessResponse(int levels, int currentLevel, int ms)
        {
            this.Levels = levels;
            this.CurrentLevel = currentLevel;
            this.Ms = ms;
        }

        public int Levels { get; }
        
        public int CurrentLevel { get; }
        
        public int Ms { get; }
    }
}
