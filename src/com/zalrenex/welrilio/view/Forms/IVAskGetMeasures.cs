/*
 * View prompt that receives counts of measures, surverses and frames and returns an
 * AskGetMeasuresResponses choice.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVAskGetMeasures
    {
        AskGetMeasuresResponses askGetMeasures(int nbMeasures, int nbSurverses, int nbFrames, bool onlyFrames);
    }
}
