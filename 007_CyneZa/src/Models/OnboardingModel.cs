/*
 * Plain data holders for onboarding content: OnboardingModel carries a title, text and image, and,
 * when IsSteps is set, a list of StepModel entries with the same fields.
 */
using System.Collections.ObjectModel;

namespace CyneZa.Models
{
    public class OnboardingModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string ImageUrl { get; set; }
        public bool IsImage { get; set; }


        public bool IsSteps { get; set; }
        public ObservableCollection<StepModel> Steps { get; set; }
    }


    public class StepModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string ImageUrl { get; set; }
    }

}
