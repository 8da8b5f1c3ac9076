using System;
using System.Windows;
using System.Windows.Controls;
using mivaVel.Input;

namespace mivaVel.Table
{
	/// <summary>
	/// Event arguments for the <see cref="TableEffect"/> events
	/// </summary>
	public sealed class TableEffectEventArgs : EventArgs
	{
		/// <summary>
		/// Immutable; the effect is fixed at construction.
		/// </summary>
		private TableEffect m_effect;

		/// <summary>
		/// Constructor for TableEffectEventArgs.
		/// </summary>
		/// <param name="effect">The TableEffect this is for.</param>
		public TableEffectEventArgs(TableEffect effect)
		{
			m_effect = effect;
		}


		/// <summary>
		/// Returns the TableEffect this corresponds to.
		/// </summary>
		public TableEffect TableEffect { get { return m_effect; } }

	}
}
