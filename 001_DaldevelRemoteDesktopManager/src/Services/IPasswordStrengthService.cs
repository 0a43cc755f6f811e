/*
 * Maps a numeric password score to a PasswordQualityEstimator, a display Color and a text.
 * Overloads that take an estimator give the colour and text without a score.
 */
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPasswordStrengthService : IService
    {
        PasswordQualityEstimator GetQuality(int score);
        Color GetQualityColor(int score);
        Color GetQualityColor(PasswordQualityEstimator passwordQuality);
        string GetQualityText(int score);
        string GetQualityText(PasswordQualityEstimator passwordQuality);
    }
}
