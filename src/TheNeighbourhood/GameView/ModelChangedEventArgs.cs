/*
 * Event data carrying the model passed with GameViewStateHandler.ModelChanged; Model can only be
 * set in the constructor.
 */
using System;
using TheNeighbourhood.GameModel;

namespace TheNeighbourhood.GameView
{
	public class ModelChangedEventArgs : EventArgs
	{
		public ModelChangedEventArgs(TheNeighbourhood.GameModel.TheNeighbourhood model)
		{
			Model = model;
		}

		public TheNeighbourhood.GameModel.TheNeighbourhood Model { get; private set; }
	}
}
