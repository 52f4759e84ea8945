using System;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Debugging;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Helpers
{
    /// <summary>
    /// ѕозвол€ет проверить завершение всех активностей в экземпл€ре метода выполнени€ и возможность выполнени€ активности над тем же экземпл€ром метода выполнени€ и тем же экземпл€ром переменной, что и родительска€ активность.
    /// </summary>
    internal static class ActivityContextHelper
    {
		/// <summary>
		/// ѕровер€ет завершение последней из всех выполн€емых активностей.
		/// </summary>
		/// <param name="context">ќбрабатываемый контекст.</param>
		/// <param name="count">счЄтчик активностей.</param>
		/// <param name="onCompleted">действие (делегат), если завершились все активности.</param>
		public static void CheckAllActivityCompleted(this NativeActivityContext context, Variable<int> count, Action<NativeActivityContext> onCompleted)
		{
			// The counter is decremented before the check, so it must start at the number of
			// running activities; onCompleted fires exactly when it reaches zero.
			var result = count.Get(context) - 1;
			count.Set(context, result);

			if (result == 0)
			{
				onCompleted(context);
			}
		}

        public static bool CycleMoveNext( this NativeActivityContext context, ActivityInstance completedInstance, Func<bool> moveNext, Action dispose = null )
        {
			// moveNext advances the enumeration; false means nothing is left to schedule and the
			// loop ends.
			if ( !moveNext() )
			{
				if ( completedInstance != null )
				{
					// A faulted child counts as canceled only while cancellation was requested, so
					// an ordinary fault does not mark the parent canceled.
					if ( completedInstance.State == ActivityInstanceState.Canceled ||
						( context.IsCancellationRequested && completedInstance.State == ActivityInstanceState.Faulted ) )
					{
						context.MarkCanceled();
					}
				}

                if ( dispose != null )
                {
                    dispose();
                }

				return false;
			}

			// Checked after advancing, so a pending cancellation stops the loop before the next
			// item is scheduled.
			if ( context.IsCancellationRequested )
			{
				context.MarkCanceled();

                if ( dispose != null )
                {
                    dispose();
                }

                return false;
			}

            return true;
        }
    }
}
