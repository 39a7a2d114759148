/*
 * Cleans ECG samples one at a time: each goes through a baseline-wander filter and then a mains
 * filter, both built by the factory. The mains coefficients follow LineFilter, and changing
 * LineFilter also resets the filter state.
 */
using System;
using Ixsavio.Sdk.Core.Filters;
using Ixsavio.Sdk.Features;

namespace Ixsavio.Sdk.Ecg
{
	internal class Filter
	{
		private int _counterFilter;
		private LineFrequency _lineFrequency;
		private short _lastReturnedValue;

		public Filter(INativeFilterFactory nativeFilterFactory, LineFrequency frequency = LineFrequency.SixtyHertz)
		{
			if (nativeFilterFactory == null)
			{
				throw new ArgumentNullException(nameof(nativeFilterFactory));
			}

			this.BaseLineFilter = nativeFilterFactory.CreateFilter();
			this.MainsFilter = nativeFilterFactory.CreateFilter();

			this._lineFrequency = frequency;
			BaseLineFilter.SetCoefficients(FilterParameters.BaseLineWanderAndSmoothingFilterCoeffA, FilterParameters.BaseLineWanderAndSmoothingFilterCoeffB);

			SetLineFrequencyCoefficients();

			Reset();
		}

		public LineFrequency LineFilter
		{
			get => _lineFrequency;

			set
			{
				_lineFrequency = value;
				SetLineFrequencyCoefficients();
				Reset();
			}
		}

		public void Reset()
		{
			_counterFilter = 0;
			_lastReturnedValue = 0;
			MainsFilter.Reset();
			BaseLineFilter.Reset();
			// Running the preset values through the baseline filter and discarding the outputs
			// fills its history before real samples arrive.
			FilterParameters.BaseLineWanderAndSmoothingFilterValues.ForEach(DiscardTheseValues);
		}

		public short FilterSample(short ecg)
		{
			double res = BaseLineFilter.Filter(ecg);          //Base Line Filter
			ecg = (short)MainsFilter.Filter(res);             //Applies chosen main frequency Filter

			// After a reset, calls 1 to 50 return the held value, which is 0. From call 51 on, the
			// counter stays at 50 and each filtered value is returned and remembered.
			if (_counterFilter != 50)
			{
				_counterFilter++;
				ecg = _lastReturnedValue;   //We are still waiting for the number of samples needed to consider the filter data are valid
			}
			else
			{
				_lastReturnedValue = ecg;
			}

			return ecg;
		}

		internal INativeFilter BaseLineFilter { get; }

		internal INativeFilter MainsFilter { get; }

		private void SetLineFrequencyCoefficients()
		{
			// Only FiftyHertz selects the 50 Hz coefficients. Any other value uses the 60 Hz set.
			if (_lineFrequency == LineFrequency.FiftyHertz)
			{
				MainsFilter.SetCoefficients(FilterParameters.FiftyHertzCoeffA, FilterParameters.FiftyHertzCoeffB);
				return;
			}

			MainsFilter.SetCoefficients(FilterParameters.SixtyHertzCoeffA, FilterParameters.SixtyHertzCoeffB);
		}

		private void DiscardTheseValues(double referencedValue)
		{
			BaseLineFilter.Filter(referencedValue);
		}
	}
}
