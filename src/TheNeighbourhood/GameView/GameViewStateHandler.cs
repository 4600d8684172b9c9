/*
 * Holds the current top-level model and raises the static ModelChanged event each time Model is
 * set, so views such as Creation can bind to it without a reference to this object.
 */
using System;
using UnityEngine;

using TheNeighbourhood.GameModel;

namespace TheNeighbourhood.GameView
{
	public class GameViewStateHandler : SOLLETRO.GameBehaviour
	{
		public static event EventHandler<ModelChangedEventArgs> ModelChanged;

		private TheNeighbourhood.GameModel.TheNeighbourhood _model;
		public TheNeighbourhood.GameModel.TheNeighbourhood Model
		{
			get { return _model; }
			set
			{
				// Raised on every assignment, including the same value or null.
				_model = value;

				ModelChangedEventArgs args = new ModelChangedEventArgs(_model);
				OnModelChanged(args);
			}
		}

		private void OnModelChanged(ModelChangedEventArgs args)
		{
			// Copying to a local keeps the null check and the call on the same delegate.
			EventHandler<ModelChangedEventArgs> handler = ModelChanged;
			if (handler != null)
			{
				handler(this, args);
			}
		}
	}
}
