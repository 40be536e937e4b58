/*
 * Stores the nodes and directed links of one paper in two arrays that grow in steps and are never
 * replaced by smaller ones. Deleting sets a slot to null instead of moving later entries, so node
 * indices stay valid. CountOfNodes and CountOfLinks count slots ever used, not live entries, and
 * loops check each slot for null. Links name their ends by node ID, so a lookup goes from link to
 * ID to index through GetNodeIndexByID. Besides adding, deleting and renaming, the class finds
 * nodes by direction for cursor movement and moves or rescales the whole paper.
 */
using System;
using System.Collections.Generic;

namespace Paper
{
	class PieceOfPaper
	{
		/// <summary>
		/// Slots 0 to CountOfNodes-1 have been used, and some may be null after deletion;
		/// GetRealCountOfNodes gives the live count.
		/// </summary>
		public int CountOfNodes;
		public int CountOfLinks;
		public Node[] Nodes;
		public Link[] Links;
		/// <summary>
		/// Initial array size, read only by the constructor; CapacityStep is how many slots each
		/// growth adds.
		/// </summary>
		public int Capacity = 100;
		public int CapacityStep = 50;

		public PieceOfPaper()
		{
			Nodes = new Node[Capacity];
			Links = new Link[Capacity];
		}

		/// <summary>
		/// Fills the first null slot left by a deletion, or else appends, growing the array by
		/// CapacityStep when it is full (100 slots become 150). IDs are not checked for duplicates,
		/// and the result is always true.
		/// </summary>
		public bool AddNode(Node NodeToAdd)
		{
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] == null)
				{
					Nodes[i] = NodeToAdd;
					return true;
				}
			}
			if(CountOfNodes == Nodes.Length )
			{
				Node[] TempNodes = new Node[Nodes.Length + CapacityStep];
				for (int i = 0; i < Nodes.Length; i++)
				{
					TempNodes[i] = Nodes[i];
				}
				Nodes = TempNodes;
			}
			Nodes[CountOfNodes] = NodeToAdd;
			CountOfNodes++;
			return true;
		}

		/// <summary>
		/// Returns "n" plus one more than the largest positive number that follows a leading "n" in
		/// any live node ID. IDs whose rest is not an integer are skipped by the caught exception.
		/// Example: n3, n7 and nx give "n8"; a paper with no such IDs gives "n1".
		/// </summary>
		public string GetNextNodeID()
		{
			int MaxID = 0;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null)
				{
					if (Nodes[i].ID.StartsWith("n"))
					{
						String StringID =  Nodes[i].ID;
						StringID = StringID.Remove(0, 1);
						int CurrentID = -1;
						try
						{
							CurrentID = Convert.ToInt32(StringID);
						}
						catch { }
						if (CurrentID > 0 && CurrentID > MaxID)
						{
							MaxID = CurrentID;
						}
					}
				}
			}
			MaxID++;
			return "n" + MaxID;
		}

		/// <summary>
		/// A link whose two ends match an existing link is not added again, yet true is still
		/// returned. Links are directed, so A to B and B to A are both kept. Slot reuse and growth
		/// work as in AddNode.
		/// </summary>
		public bool AddLink(Link LinkToAdd)
		{
			if (LinkExists(LinkToAdd))
			{
				return true;
			}
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] == null)
				{
					Links[i] = LinkToAdd;
					return true;
				}
			}
			if (CountOfLinks == Links.Length)
			{
				Link[] TempLinks = new Link[Links.Length + CapacityStep];
				for (int i = 0; i < Links.Length; i++)
				{
					TempLinks[i] = Links[i];
				}
				Links = TempLinks;
			}
			Links[CountOfLinks] = LinkToAdd;
			CountOfLinks++;
			return true;
		}

		public bool AddLink(string FromNodeID, string ToNodeID)
		{
			return AddLink(new Link(FromNodeID, ToNodeID));
		}

		public bool AddLink(Node FromNode, Node ToNode)
		{
			return AddLink(new Link(FromNode.ID, ToNode.ID));
		}

		/// <summary>
		/// Both indices must point to live node slots, since the IDs are read from them.
		/// </summary>
		public bool AddLink(int FromNodeIndex, int ToNodeIndex)
		{
			return AddLink(Nodes[FromNodeIndex], Nodes[ToNodeIndex]);
		}

		public bool LinkExists(Link LinkForCheck)
		{
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] != null)
				{
					if (Links[i].FromNodeID == LinkForCheck.FromNodeID && Links[i].ToNodeID == LinkForCheck.ToNodeID)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void DeselectAllNodes()
		{
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null)
				{
					Nodes[i].IsSelected = false;
				}
			}
		}

		public bool SelectAllNodes()
		{
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null)
				{
					Nodes[i].IsSelected = true;
				}
			}
			return true;
		}

		public int GetNodeIndexByID(string StringID)
		{
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null && Nodes[i].ID == StringID)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the source of the first link, in array order, that ends at StringID, or an empty
		/// string when no link does.
		/// </summary>
		public string GetFirstParentNodeID(string StringID)
		{
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] != null)
				{
					if (Links[i].ToNodeID == StringID)
					{
						return Links[i].FromNodeID;
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Returns -1 when no link ends at the node, or when the source ID of that link is not on
		/// the paper.
		/// </summary>
		public int GetFirstParentNodeIndex(string StringID)
		{
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] != null)
				{
					if (Links[i].ToNodeID == StringID)
					{
						return GetNodeIndexByID(Links[i].FromNodeID);
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// cNodeIndex must hold a live node, because its ID is compared with the end of each link.
		/// </summary>
		public int GetFirstParentNodeIndex(int cNodeIndex)
		{
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] != null)
				{
					if (Links[i].ToNodeID == Nodes[cNodeIndex].ID)
					{
						return GetNodeIndexByID (Links[i].FromNodeID);
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Picks the nearest node with a smaller Y, scoring each candidate by sqrt(dy*dy +
		/// CursorHorizontalCoef*dx*dx) so sideways distance can weigh more or less. With a
		/// coefficient of 4, a node 10 straight above scores 10, and one 6 above and 5 aside scores
		/// sqrt(36+100), about 11.7, so the straight one wins. Level nodes are never chosen, ties
		/// keep the earlier index, and -1 means nothing is above.
		/// </summary>
		public int GetFirstUpNodeIndex(int cNodeIndex)
		{
			int cNodeX = Nodes[cNodeIndex].X;
			int cNodeY = Nodes[cNodeIndex].Y;
			int UpNodeIndex = -1;
			double UpNodeLength = -1;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null && i != cNodeIndex)
				{
					if (Nodes[i].Y < cNodeY)
					{
						double NodeLength = Math.Sqrt(Math.Pow(Nodes[i].Y - cNodeY, 2) + Settings.CursorHorizontalCoef * Math.Pow(Nodes[i].X - cNodeX, 2));
						if (UpNodeIndex == -1 || NodeLength < UpNodeLength)
						{
							UpNodeIndex = i;
							UpNodeLength = NodeLength;
						}
					}
				}
			}
			return UpNodeIndex;
		}

		/// <summary>
		/// Works as GetFirstUpNodeIndex, but among nodes with a larger Y.
		/// </summary>
		public int GetFirstDownNodeIndex(int cNodeIndex)
		{
			int cNodeX = Nodes[cNodeIndex].X;
			int cNodeY = Nodes[cNodeIndex].Y;
			int FirstIndex = -1;
			double MinLength = -1;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null && i != cNodeIndex)
				{
					if (Nodes[i].Y > cNodeY)
					{
						double NodeLength = Math.Sqrt(Math.Pow(Nodes[i].Y - cNodeY, 2) + Settings.CursorHorizontalCoef * Math.Pow(Nodes[i].X - cNodeX, 2));
						if (FirstIndex == -1 || NodeLength < MinLength)
						{
							FirstIndex = i;
							MinLength = NodeLength;
						}
					}
				}
			}
			return FirstIndex;
		}

		/// <summary>
		/// Horizontal counterpart of the up and down search: candidates have a smaller X, and the
		/// vertical offset is weighted by CursorVerticalCoef.
		/// </summary>
		public int GetFirstLeftNodeIndex(int cNodeIndex)
		{
			int cNodeX = Nodes[cNodeIndex].X;
			int cNodeY = Nodes[cNodeIndex].Y;
			int FirstIndex = -1;
			double MinLength = -1;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null && i != cNodeIndex)
				{
					if (Nodes[i].X < cNodeX)
					{
						double NodeLength = Math.Sqrt(Settings.CursorVerticalCoef * Math.Pow(Nodes[i].Y - cNodeY, 2) + Math.Pow(Nodes[i].X - cNodeX, 2));
						if (FirstIndex == -1 || NodeLength < MinLength)
						{
							FirstIndex = i;
							MinLength = NodeLength;
						}
					}
				}
			}
			return FirstIndex;
		}

		/// <summary>
		/// Works as GetFirstLeftNodeIndex, but among nodes with a larger X.
		/// </summary>
		public int GetFirstRightNodeIndex(int cNodeIndex)
		{
			int cNodeX = Nodes[cNodeIndex].X;
			int cNodeY = Nodes[cNodeIndex].Y;
			int FirstIndex = -1;
			double MinLength = -1;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null && i != cNodeIndex)
				{
					if (Nodes[i].X > cNodeX)
					{
						double NodeLength = Math.Sqrt(Settings.CursorVerticalCoef * Math.Pow(Nodes[i].Y - cNodeY, 2) + Math.Pow(Nodes[i].X - cNodeX, 2));
						if (FirstIndex == -1 || NodeLength < MinLength)
						{
							FirstIndex = i;
							MinLength = NodeLength;
						}
					}
				}
			}
			return FirstIndex;
		}

		/// <summary>
		/// Rescales each live node and link through its own ChangeScale, and always returns true.
		/// </summary>
		public bool ChangeScale(float Scale)
		{
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null)
				{
					Nodes[i].ChangeScale(Scale);
				}
			}
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] != null)
				{
					Links[i].ChangeScale(Scale);
				}
			}
			return true;
		}

		public bool SaveCoordinatesForAllNodes()
		{
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null)
				{
					Nodes[i].SaveCurrentCoordinates();
				}
			}
			return true;
		}

		/// <summary>
		/// Removes each link that starts or ends at the node first, while its ID can still be read,
		/// then empties the slot. Indices outside 0 to CountOfNodes-1 return false.
		/// </summary>
		public bool DeleteOneNode(int NodeIndex)
		{
			if (NodeIndex >= 0 && NodeIndex < CountOfNodes)
			{
				for (int i = 0; i < CountOfLinks; i++)
				{
					if (Links[i] != null)
					{
						if (Links[i].FromNodeID == Nodes[NodeIndex].ID ||
							Links[i].ToNodeID == Nodes[NodeIndex].ID)
						{
							Links[i] = null;
						}
					}
				}
				// Delete the node
				Nodes[NodeIndex] = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Deletes the selection only when the given node is part of it, and otherwise returns 0;
		/// that slot must hold a node.
		/// </summary>
		public int DeleteAllSelectedNodes(int CurrentNodeIndex)
		{
			if (Nodes[CurrentNodeIndex].IsSelected)
			{
				return DeleteAllSelectedNodes();
			}
			return 0;
		}

		/// <summary>
		/// Returns how many nodes were removed; their links go with them through DeleteOneNode.
		/// </summary>
		public int DeleteAllSelectedNodes()
		{
			int DeletedNodesCount = 0;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null && Nodes[i].IsSelected)
				{
					DeleteOneNode(i);
					DeletedNodesCount++;
				}
			}
			return DeletedNodesCount;
		}

		/// <summary>
		/// Empties every slot but keeps the arrays and both counts, so later AddNode and AddLink
		/// calls refill the freed slots first.
		/// </summary>
		public int DeleteAllNodes()
		{
			int DeletedNodesCount = 0;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null)
				{
					Nodes[i] = null;
					DeletedNodesCount++;
				}
			}
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] != null)
				{
					Links[i] = null;
				}
			}
			return DeletedNodesCount;
		}

		public bool DeleteOneLink(int LinkIndex)
		{
			if (LinkIndex >= 0)
			{
				Paper.CurrentPieceOfPaper.Links[LinkIndex] = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false and changes nothing when any node already has NewID, which includes the
		/// case where NewID equals OldID. Otherwise it renames the first node with OldID and
		/// updates links whose FromNodeID, or failing that ToNodeID, matches. True is returned even
		/// if no node had OldID.
		/// </summary>
		public bool ChangeIDForNodeAndLinks(string OldID, string NewID)
		{
			// Check, whether the new ID already exists
			for (int i = 0; i < CountOfNodes; i++)
			{
				Node tempNode = Nodes[i];
				if (tempNode != null)
				{
					if (tempNode.ID == NewID)
					{
						return false;
					}
				}
			}
			// Change node's ID
			for (int i = 0; i < CountOfNodes; i++)
			{
				Node tempNode = Nodes[i];
				if (tempNode != null)
				{
					if (tempNode.ID == OldID)
					{
						tempNode.ID = NewID;
						break;
					}
				}
			}
			// Change the IDs in the links
			for (int i = 0; i < CountOfLinks; i++)
			{
				Link tempLink = Links[i];
				if (tempLink == null)
				{
					continue;
				}
				if (tempLink.FromNodeID == OldID)
				{
					tempLink.FromNodeID = NewID;
				}
				else if (tempLink.ToNodeID == OldID)
				{
					tempLink.ToNodeID = NewID;
				}
			}
			return true;
		}

		/// <summary>
		/// Shifts all nodes together so the top-left corner of their bounding box lands on (x, y),
		/// then refreshes and stores the coordinates of each node. Example: nodes at (150,200) and
		/// (300,120) have the corner (150,120), so MoveTo(10,10) puts them at (10,90) and (160,10).
		/// </summary>
		public void MoveTo(int x, int y)
		{
			int ScreenMinX = 100000;
			int ScreenMinY = 100000;
			if (CountOfNodes > 0)
			{
				for (int i = 0; i < CountOfNodes; i++)
				{
					Node cNode = Nodes[i];
					if (cNode != null)
					{
						if (cNode.X < ScreenMinX)
						{
							ScreenMinX = cNode.X;
						}
						if (cNode.Y < ScreenMinY)
						{
							ScreenMinY = cNode.Y;
						}
					}
				}
				for (int i = 0; i < CountOfNodes; i++)
				{
					Node cNode = Nodes[i];
					if (cNode != null)
					{
						cNode.X = cNode.X - ScreenMinX + x;
						cNode.Y = cNode.Y - ScreenMinY + y;
						cNode.AssignAllDependentCoordinates();
						cNode.SaveCurrentCoordinates();
					}
				}
			}
		}

		/// <summary>
		/// CountOfNodes also counts emptied slots; ActionsForFile uses this live count to decide
		/// whether there is anything to save.
		/// </summary>
		public int GetRealCountOfNodes()
		{
			int Count = 0;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null)
				{
					Count++;
				}
			}
			return Count;
		}

		/// <summary>
		/// Among the targets of links that start at cNodeID, returns the ID of the one with the
		/// largest Y. Ties keep the earlier link, and a node without children gives an empty
		/// string. FirstChildFound stays true until the first child is taken, and each target must
		/// exist on the current paper.
		/// </summary>
		public string GetLowerChildNodeID(string cNodeID)
		{
			string LowerID = "";
			float LowerY = 0;
			bool FirstChildFound = true;
			for (int LinkIndex = 0; LinkIndex < CountOfLinks; LinkIndex++)
			{
				if (Links[LinkIndex] != null)
				{
					if (Links[LinkIndex].FromNodeID == cNodeID)
					{
						Node cNode = Paper.CurrentPieceOfPaper.GetNodeByID(Links[LinkIndex].ToNodeID);
						if (FirstChildFound == true ||
							(FirstChildFound == false && cNode.Y > LowerY))
						{
							LowerY = cNode.Y;
							LowerID = cNode.ID;
							FirstChildFound = false;
						}
					}
				}
			}
			return LowerID;
		}

		/// <summary>
		/// The ID must exist, because an unknown ID gives index -1, which throws
		/// IndexOutOfRangeException.
		/// </summary>
		public Node GetNodeByID(string cNodeID)
		{
			return Nodes[GetNodeIndexByID(cNodeID)];
		}

		public int GetRealCountOfLinks()
		{
			int Count = 0;
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] != null)
				{
					Count++;
				}
			}
			return Count;
		}

		/// <summary>
		/// Builds a new Node from eleven of the properties of n through the constructor; n itself
		/// is not changed.
		/// </summary>
		public static Node GetCopyOfNode(Node n)
		{
			return new Node(n.ID, n.X, n.Y, n.Text, n.TextFont,
				n.TextColor, n.IconFilename, n.Comment, n.Status, n.ShortcutTo, n.BackgroundColor);
		}

		public static Link GetCopyOfLink(Link l)
		{
			return new Link(l.FromNodeID, l.ToNodeID, l.Text, l.Font, l.TextColor, l.BackgroundColor);
		}

		public int GetCountOfSelectedNodes()
		{
			int count = 0;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null && Nodes[i].IsSelected)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Keeps the first selected node, then switches to a later one only if its X and Y are both
		/// less than or equal to those of the current pick (&amp;&amp; binds before ||). Example:
		/// (50,80) is taken first, (40,90) is skipped because 90 &gt; 80, then (30,20) is taken.
		/// Returns -1 when nothing is selected.
		/// </summary>
		public int GetFirstSelectedNodeIndex()
		{
			int index = -1;
			bool found = false;
			float CurrentMinX = 0, CurrentMinY = 0;
			for (int i = 0; i < CountOfNodes; i++)
			{
				if (Nodes[i] != null && Nodes[i].IsSelected)
				{
					if (!found || CurrentMinX >= Nodes[i].X && CurrentMinY >= Nodes[i].Y)
					{
						CurrentMinX = Nodes[i].X;
						CurrentMinY = Nodes[i].Y;
						found = true;
						index = i;
					}
				}
			}
			return index;
		}

		/// <summary>
		/// Recomputes the links that touch the node, then the node itself; the ID must exist,
		/// because GetNodeByID is used.
		/// </summary>
		public void AssignAllDependentCoordinatesForNodeAndAttachedLinks(string nodeId)
		{
			AssignAllDependentCoordinatesForLinksAttachedToNode(nodeId);
			GetNodeByID(nodeId).AssignAllDependentCoordinates();
		}

		public void AssignAllDependentCoordinatesForLinksAttachedToNode(string nodeId)
		{
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] != null)
				{
					if (Links[i].FromNodeID == nodeId ||
						Links[i].ToNodeID == nodeId)
					{
						Links[i].AssignAllDependentCoordinates();
					}
				}
			}
		}

		/// <summary>
		/// OpenFileWithoutDialog calls this right after a loaded paper becomes current.
		/// </summary>
		public void AssignAllDependentCoordinatesForAllLinks()
		{
			for (int i = 0; i < CountOfLinks; i++)
			{
				if (Links[i] != null)
				{
					Links[i].AssignAllDependentCoordinates();
				}
			}
		}
	}
}
