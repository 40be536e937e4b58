namespace Paper
{
	internal static class Paper
	{
		/// <summary>
        /// ссылка на текущий рабочий PieceOfPaper
		/// </summary>
		public static PieceOfPaper CurrentPieceOfPaper;

		/// <summary>
		/// Добавляет PieceOfPaper к текущему Paper
		/// </summary>
		public static bool AddPieceOfPaper(PieceOfPaper pop)
		{
			if (pop.CountOfNodes <= 0)
			{
				return false;
			}
			// ищем совпадающие ID номера, меняем их
			for (int i = 0; i < pop.CountOfNodes; i++)
			{
				Node node = pop.Nodes[i];
				if (node != null)
				{
					if (CurrentPieceOfPaper.GetNodeIndexByID(node.ID) >= 0)
					{
						// совпал ID номер!
						string NewID = CurrentPieceOfPaper.GetNextNodeID();
						while(true)
						{
							// нужно его поменять!
							if (pop.ChangeIDForNodeAndLinks(node.ID, NewID) == true)
							{
								break;
							}
							// the piece holds that ID too: the next number is tried
							NewID = "n" + (System.Convert.ToInt32(NewID.Remove(0, 1)) + 1);
						}
					}
					// добавляем ноду.
					CurrentPieceOfPaper.AddNode(PieceOfPaper.GetCopyOfNode(node));
				}
			}
			for (int i = 0; i < pop.CountOfLinks; i++)
			{
				Link link = pop.Links[i];
				if (link != null)
				{
					if (pop.GetNodeIndexByID(link.FromNodeID) >= 0 && pop.GetNodeIndexByID(link.ToNodeID) >= 0)
					{
						{
							// the link is inside!
							Link newLink = PieceOfPaper.GetCopyOfLink(link);
							newLink.AssignAllDependentCoordinates();
							CurrentPieceOfPaper.AddLink(newLink);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// индекс ноды, над которым находится мышь в данный момент
		/// </summary>
		public static int CurrentHoverNodeIndex = -1;

		/// <summary>
		/// индекс ноды, которая отредактированна в данный момент
		/// </summary>
        public static int CurrentEditedNodeIndex = -1;

		/// <summary>
		/// true, если нужно нарисовать 
		/// </summary>
		public static bool DrawCreatingLink = false;

		/// <summary>
		/// куда будет иметь руку линк
		/// </summary>
		public static int CreatingLinkToX = -1;
		/// <summary>
		/// куда будет иметь руку линк
		/// </summary>
		public static int CreatingLinkToY = -1;
		/// <summary>
		/// номер ноды откуда идет линк
		/// </summary>
		public static int CreatingLinkFromNodeIndex = -1;
        /// <summary>
        /// если нода, куда придет линк, уже существует, то относится сюда
        /// </summary>
		public static int CreatingLinkToNodeIndex = -1;

		/// <summary>
		/// индекс линка, над которым сейчас находится курсор
		/// </summary>
		public static int CurrentHoverLinkIndex = -1;
		// # оптимизация
		
		/// <summary>
		/// координата X линка под курсором. 
		/// </summary>
		public static int CurrentHoverLinkX = -1;
		
		/// <summary>
		/// координата Y
		/// </summary>
		public static int CurrentHoverLinkY = -1;
		public static int CurrentHoverLinkWidth = -1;
		public static int CurrentHoverLinkHeight = -1;

		public static int CurrentHoverLinkX1 = -1;
		public static int CurrentHoverLinkX2 = -1;
		public static int CurrentHoverLinkY1 = -1;
		public static int CurrentHoverLinkY2 = -1;

        public static bool IsSchematicView = false;

	}
}
