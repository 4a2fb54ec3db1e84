/*
 * A generic pair container lets two main financial models travel as one IMainFInancialModel, and a
 * static helper builds such pairs either from compile-time types or from the runtime types of two
 * instances.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.FinancialProducts.CalculationModel.Base
{
    public interface IMainFInancialModel
    {
    }

    public class ComplexMainModel<TMainModel1, TMainModel2>
        : IMainFInancialModel
        where TMainModel1 : class, IMainFInancialModel
        where TMainModel2 : class, IMainFInancialModel
    {
        /// <summary>
        /// The parameterless constructor lets Newtonsoft.Json create the pair and then fill
        /// MainModel1 and MainModel2 from their JSON keys.
        /// </summary>
        public ComplexMainModel()
        {
        }

        public ComplexMainModel(TMainModel1 mainModel1, TMainModel2 mainModel2)
        {
            this.MainModel1 = mainModel1;
            this.MainModel2 = mainModel2;
        }

        [JsonProperty(nameof(MainModel1))]
        public TMainModel1 MainModel1 { get; set; }

        [JsonProperty(nameof(MainModel2))]
        public TMainModel2 MainModel2 { get; set; }
    }

    public static class ComplexMainModel
    {
        /// <summary>
        /// Type arguments come from the declared argument types, and null models are accepted and
        /// stored as they are.
        /// </summary>
        public static ComplexMainModel<TMainModel1, TMainModel2> CreateComplex<TMainModel1, TMainModel2>(TMainModel1 mainModel1, TMainModel2 mainModel2)
            where TMainModel1 : class, IMainFInancialModel
            where TMainModel2 : class, IMainFInancialModel
        {
            return new ComplexMainModel<TMainModel1, TMainModel2>
            {
                MainModel1 = mainModel1,
                MainModel2 = mainModel2,
            };
        }

        public static IMainFInancialModel CreateComplex(IMainFInancialModel mainModel1, IMainFInancialModel mainModel2)
        {
            if (mainModel1 == null)
            {
                throw new System.ArgumentNullException(nameof(mainModel1));
            }

            if (mainModel2 == null)
            {
                throw new System.ArgumentNullException(nameof(mainModel2));
            }

            // The pair type is built from runtime types: a ZalogDailyModel and a
            // ZalogScheduleModel passed as IMainFInancialModel yield
            // ComplexMainModel<ZalogDailyModel, ZalogScheduleModel> through its two-argument
            // constructor.
            return System.Activator.CreateInstance(typeof(ComplexMainModel<,>).MakeGenericType(mainModel1.GetType(), mainModel2.GetType()), mainModel1, mainModel2) as IMainFInancialModel;
        }
    }
}
