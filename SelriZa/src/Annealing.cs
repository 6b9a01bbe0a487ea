/*
 * Decides whether a candidate solution is accepted in a simulated-annealing search. The
 * constructor fixes both efficiencies, the step number, the cooling schedule, the rate and the
 * start temperature, so each instance answers one accept-or-reject question. acceptance derives
 * the current temperature from the schedule and then draws once from the shared Random.
 */
using System;

namespace SelriZa
{
    internal class Annealing
    {

        internal Annealing(double efficiency_i, double efficiency_o, int step, CoolingSchedule function, double alpha, double t, Random random)
        {
            _efficiencyI = efficiency_i;
            _efficiencyO = efficiency_o;
            _step = step;
            _function = function;
            _alpha = alpha;
            _T = t;
            _random = random;
        }

        private Random _random;
        private double _efficiencyI { get; set; }
        private double _efficiencyO { get; set; }
        private int _step { get; set; }
        private CoolingSchedule _function { get; set; }
        private double _alpha { get; set; }
        private double _T { get; set; }


        internal bool acceptance()
        {
            double T_new = _coolingSelection();
            // If _efficiencyO exceeds _efficiencyI the exponent is positive, the probability is
            // above 1 and the draw always accepts. With I = 10, O = 8 and T = 2 the probability is
            // exp(-1) ≈ 0.37.
            double probability = Math.Exp(-(_efficiencyI - _efficiencyO) / T_new);
            double random_value = _random.NextDouble();
            if (random_value < probability)
            {
                return true; //Accept the new solution
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the temperature at _step. The linear schedule is floored at 1e-5, and any unlisted
        /// value falls back to the exponential form; T = 100, alpha = 0.9 and step = 2 give 81.
        /// </summary>
        private double _coolingSelection()
        {
            switch (_function)
            {
                case CoolingSchedule.Linear:
                    return Math.Max(_T - _alpha * _step, 1e-5);
                case CoolingSchedule.Exponential:
                    return _T * Math.Pow(_alpha, _step);
                case CoolingSchedule.Logarithmic:
                    return _T / Math.Log(_step + _alpha);
                case CoolingSchedule.Reciprocal:
                    return _T / (1 + _alpha * _step);
                case CoolingSchedule.Quadratic:
                    return _T / (1 + _alpha * Math.Pow(_step, 2));
                default:
                    return _T * Math.Pow(_alpha, _step);
            }
        }

    }
}
