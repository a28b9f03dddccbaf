/*
 * Builds and holds one target system for a run. Generate lays out a chain of areas, picks contract
 * targets from the character's current contract, copies every area's nodes into one system-wide
 * list, and then has each node generate its ICE. The areas are the primary store: the flat node
 * list is rebuilt from them, in area order, both by Generate and by Load. Save and Load read and
 * write the same one-value-per-line sequence, so their order must stay matched. RouteResponseIC,
 * SetReactivateTime and MarkContractNodes then act on this state during play, reading the global
 * character and contract.
 */
#region Using Statements
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
#endregion

namespace CyberDeck
{
    /// <summary>
    /// A computer system
    /// </summary>
    public class ClassSystem
    {
        /// <summary>
        /// Values held in alert. Generate starts at yellow when the character's alert entry for the
        /// corporation is nonzero; otherwise the constructor's green stays.
        /// </summary>
        public const int ALERT_GREEN = 0;
        public const int ALERT_YELLOW = 1;
        public const int ALERT_RED = 2;

        public delegate void Read(StreamReader reader, short Major, short Minor);
        public delegate void Write(StreamWriter writer);

        /// <summary>
        /// Unit steps indexed 0 to 3: (0,-1), (1,0), (0,1), (-1,0).
        /// </summary>
        public static Point[] DirCoord=new Point[4] {new Point(0,-1), new Point(1,0), new Point(0,1), new Point(-1,0)};

        /// <summary>
        /// Load sets this to the first node of the first area, because the saved format does not
        /// store it separately.
        /// </summary>
        ClassNode CPU;
        /// <summary>
        /// The outgoing portal of the last area. Save stores it as an index into that area's node
        /// list, and Load turns that index back into the node.
        /// </summary>
        public ClassNode PortalOut;

        public List<ClassNode> NodeList
        {
            get
            {
                return nodeList;
            }
        }

        public List<ClassArea> AreaList=new List<ClassArea>();
        List<ClassICE> iceList = new List<ClassICE>();
        /// <summary>
        /// Saved and loaded as a second list, right after the live ICE.
        /// </summary>
        public List<ClassICE> DeadIceList = new List<ClassICE>();

        /// <summary>
        /// Every node of every area, in area order. Filled from AreaList rather than kept on its
        /// own.
        /// </summary>
        List<ClassNode> nodeList = new List<ClassNode>();

        int alert;
        int rating;
        public int TurnsUntilCrash;
        public bool ExternalAlarmsDeactivated;
        bool backdoor;
        public int IceReactivateTime;

        int Corporation;

		public int nCorporation
		{
			get
			{
				return Corporation;
			}
			set
			{
				Corporation=value;
			}
		}

        public List<ClassICE> IceList
        {
            get
            {
                return iceList;
            }
        }

        public int Alert
        {
            get
            {
                return alert;
            }
            set
            {
                alert = value;
            }
        }

        public int Rating
        {
            get
            {
                return rating;
            }
            set
            {
                rating = value;
            }
        }
        public ClassNode SystemCPU
        {
            get
            {
                return CPU;
            }
            set
            {
                CPU = value;
            }
        }
        public bool Backdoor
        {
            get
            {
                return backdoor;
            }
            set
            {
                backdoor = value;
            }
        }

        public bool PasscodeAccessed;

        public ClassSystem()
        {
            CPU = null;
            PortalOut = null;
            alert = ClassSystem.ALERT_GREEN;
            TurnsUntilCrash = 0;
            ExternalAlarmsDeactivated = false;
            backdoor = false;
            IceReactivateTime = 0;
            PasscodeAccessed = false;
        }
        
        ~ClassSystem()
        {
            AreaList.Clear();
            iceList.Clear();
            DeadIceList.Clear();
            nodeList.Clear();
        }

        //==============================================================================
        // Generate
        // -Generate the System
        //==============================================================================
        public void Generate(int iCorporation, int iSystemSize, long dwFlags)
        {
            int nBreadth;
            int nDepth;
            int nLevel;

			int s;
            ClassArea area=null;
            int id=0;
            Corporation = iCorporation;
            Rating = iSystemSize;
            if (GameGlobals.Character.SystemAlerts[GameGlobals.Character.System.nCorporation] != 0)
                alert = ClassSystem.ALERT_YELLOW;

            //
            // Build a List of lists of nodes.
            //
            nBreadth = (iSystemSize + 3) / 4;
            // Worked example for size 6: breadth (6+3)/4 = 2 and depth ((6-1)%4)+2 = 3, so the
            // loop builds two areas with depths 3 and 4 at levels 0 and 1. For size 4: breadth 1,
            // depth 4. For size 5: breadth 2, depth 2. A size of at least 1 is needed to create
            // any area, and PortalOut below reads the last one built.
            nDepth = ((iSystemSize - 1) % 4) + nBreadth;
            nLevel = 0;

            // Each pass makes the next area one step deeper and one level further. id is passed by
            // reference so its count carries on from area to area.
            while (nBreadth-- > 0)
            {
                area = new ClassArea(this);
                area.GenerateArea(nDepth++, nLevel++, ref id);
                AreaList.Add(area);
            }

            //
            // Save the last Area Portal Node
            //
            PortalOut = area.AreaPortalOut;

            //
            // Determine Contract Targets
            //
			int i;
			List<ClassNode> cNodes=new List<ClassNode>();
			ClassNode node;
			// Each target picks a random area on its own, so one area can receive several targets.
			// The contract type decides which kind of node is chosen and how it is marked.
			switch(GameGlobals.Character.Contract.Type)
			{
				case ClassContract.CONTRACT_TYPE.CONT_STEAL:
				case ClassContract.CONTRACT_TYPE.CONT_STEAL_ERASE:
				case ClassContract.CONTRACT_TYPE.CONT_ERASE:
				case ClassContract.CONTRACT_TYPE.CONT_EDIT:
					for (i=0; i < GameGlobals.Character.Contract.NumTargets; i++)
					{
						// As everywhere here, Random(n) is used as an index into a list of n
						// items, so it yields 0 to n-1.
						s = GameGlobals.Random(AreaList.Count);
						area = AreaList[s];
						//
						// Randomly select a Data Store
						//
						foreach(ClassNode n in area.NodeList)
						{
							if(n.NodeType==ClassNode.NODE_TYPES.NT_DS)
								cNodes.Add(n);
						}
						s = GameGlobals.Random(cNodes.Count);
						node = cNodes[s];
						// The candidate list is emptied after each pick so the next target starts
						// from its own area's candidates.
						cNodes.Clear();
						
						//
						// Add a contract file
						//
				        ClassFile F = new ClassFile();

				        F.Type = ClassFile.FT_QUEST;
				        F.Generate(node);
				
				        //
				        // Add the Contract File to the Node
				        //
				        s = GameGlobals.Random(node.FileList.Count + 1);
				        // Random(Count+1) allows every position, including the end. With 3 files s
				        // runs from 0 to 3, and s == 3 appends.
				        if (s == node.FileList.Count)
				            node.FileList.Add(F);
				        else
				            node.FileList.Insert(s, F);

				        // SubType 1 is how a data store is recognised as a contract target by
				        // BuildNodeList and MarkContractNodes.
				        node.SubType = 1;
				        				
					}
					break;
				case ClassContract.CONTRACT_TYPE.CONT_DEACTIVATE_IO:
				case ClassContract.CONTRACT_TYPE.CONT_ACTIVATE_IO:
				case ClassContract.CONTRACT_TYPE.CONT_SABOTAGE_IO:
					for (i=0; i < GameGlobals.Character.Contract.NumTargets; i++)
					{
						s = GameGlobals.Random(AreaList.Count);
						area = AreaList[s];
						//
						// Randomly select an I/O node
						//
						foreach(ClassNode n in area.NodeList)
						{
							// Only I/O nodes still at the default subtype are candidates, so a
							// node already turned into a target is not picked again.
							if (n.NodeType == ClassNode.NODE_TYPES.NT_IO && n.SubType == ClassNode.IO_DEFAULT)
								cNodes.Add(n);
						}
						// When the chosen area has no free I/O node, a new one is attached to the
						// area SPU.
						if (cNodes.Count == 0)
						{
							s=area.NodeList.Count;
							node=area.AddNode(area.AreaSPU, ClassNode.NODE_TYPES.NT_IO, ref s);
							node.GenerateName();
						}
						else
						{
							s = GameGlobals.Random(cNodes.Count);
							node = cNodes[s];
							cNodes.Clear();
						}
						// IO_QUEST is the value BuildNodeList and MarkContractNodes match for I/O
						// targets.
						node.SubType=ClassNode.IO_QUEST;
					}
					break;
				case ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM:
					// A CPU target needs no node chosen. Any other target is an I/O node when the
					// contract names I/O, and a data store otherwise.
					if(GameGlobals.Character.Contract.TargetObject!=ClassContract.CONTRACT_TARGETS.CT_NODE_CPU)
					{
						ClassNode.NODE_TYPES Type;
						if(GameGlobals.Character.Contract.TargetObject==ClassContract.CONTRACT_TARGETS.CT_NODE_IO)
							Type=ClassNode.NODE_TYPES.NT_IO;
						else
							Type=ClassNode.NODE_TYPES.NT_DS;
							
						for (i=0; i < GameGlobals.Character.Contract.NumTargets; i++)
						{
							s = GameGlobals.Random(AreaList.Count);
							area = AreaList[s];
							//
							// Randomly select a target node
							//
							foreach(ClassNode n in area.NodeList)
							{
								// SubType 0 leaves out nodes of this type that already carry a
								// subtype, including earlier targets.
								if (n.NodeType == Type && n.SubType == 0)
									cNodes.Add(n);
							}
							if (cNodes.Count == 0)
							{
								s=area.NodeList.Count;
								node=area.AddNode(area.AreaSPU, Type, ref s);
								node.GenerateName();
							}
							else
							{
								s = GameGlobals.Random(cNodes.Count);
								node = cNodes[s];
								cNodes.Clear();
							}
							// Marks the chosen node, found or newly added, as this contract's
							// target.
							node.SubType=1;
						}
					}
					break;
			}

            // The system list is built area by area, as Load rebuilds it, once the contract nodes
            // (and any junctions they brought) are in their areas.
            foreach (ClassArea a in AreaList)
                nodeList.AddRange(a.NodeList);

            //
            // Randomly generate ICE
            //
            foreach(ClassNode n in nodeList)
                n.GenerateICE();

		}
		
		//==============================================================================
        // RouteResponseIC
        // -Route Response IC
        //==============================================================================
        public void RouteResponseIC(ClassNode Node)
        {
            // Only response ICE is routed, and those with bit 0x10 in State are skipped. An ICE in
            // the same area but on another node gets State 3 and Node as its target. One already
            // on Node gets 18 if the character is there, or 4 otherwise. One in another area gets
            // 4. Since 18 is 0x12, it has bit 0x10 set, so later calls skip that ICE.
            foreach(ClassICE icePtr in iceList)
            {
                // just register
                if (icePtr.Response)
                {
                    if ((icePtr.State & 0x10) != 0)
                        continue;

                    if (icePtr.CurrentNode.ParentArea == Node.ParentArea)
                    {
                        if ( icePtr.CurrentNode != Node)
                        {
                            icePtr.State = 3;
                            icePtr.TargetNode = Node;
                        }
                        else
                        {
                            if (icePtr.CurrentNode == GameGlobals.Character.CurrentNode)
                                icePtr.State = 18;
                            else
                                icePtr.State = 4;
                        }
                    }
                    else
                        icePtr.State = 4;
                }
            }
        }

        //==============================================================================
        // SetReactivateTime
        // -Set ICE reactivation Time
        //==============================================================================
        public void SetReactivateTime(bool AlreadyActive)
        {
            // Rating 8 gives a base of 10 - (8>>2) = 8. If the ICE is not already active, the
            // increase is 21 - 8 = 13, minus Random(13) (0 to 12), so 1 to 13 is added, for a
            // total of 9 to 21.
            IceReactivateTime = 10 - (Rating >> 2);
            if (!AlreadyActive)
            {
                int reactIncrease;

                if (Alert == ClassSystem.ALERT_RED)
                    reactIncrease = 21 - Rating;
                else
                    reactIncrease = 21 - Rating;
                reactIncrease -= GameGlobals.Random(reactIncrease);
                IceReactivateTime += reactIncrease;
            }
        }

        //==============================================================================
        // BuildFileList
        // -Build a list of all of the files
        //==============================================================================
		public void BuildFileList(List<ClassFile> Files, bool ContractOnly)
		{
			// Appends to the caller's list without clearing it, area by area. ContractOnly keeps
			// only FT_QUEST files.
			foreach(ClassArea area in AreaList)
			{
				foreach(ClassNode node in area.NodeList)
				{
					if(ContractOnly)
					{
						foreach(ClassFile file in node.FileList)
						{
							if(file.Type==ClassFile.FT_QUEST)
								Files.Add(file);
						}
					}
					else
						Files.AddRange(node.FileList);
				}
			}
		}
		
		//==============================================================================
        // BuildNodeList
        // -Build a list of all of the Nodes
        //==============================================================================
		public void BuildNodeList(List<ClassNode> Nodes, ClassNode.NODE_TYPES Type, bool ContractOnly)
		{
			// Appends matching nodes to the caller's list. With ContractOnly, an I/O node must be
			// IO_QUEST and a data store must have SubType 1, so any other type yields nothing.
			foreach(ClassArea area in AreaList)
			{
				foreach(ClassNode node in area.NodeList)
				{
					if(node.NodeType==Type)
					{
						if(ContractOnly)
						{
							if(Type==ClassNode.NODE_TYPES.NT_IO && node.SubType==ClassNode.IO_QUEST)
								Nodes.Add(node);
							else if(Type==ClassNode.NODE_TYPES.NT_DS && node.SubType==1)
								Nodes.Add(node);
						}
						else
							Nodes.Add(node);
					}
				}
			}
		}
		
		//==============================================================================
        // Save
        // -Save the System
        //==============================================================================
        public void Save(StreamWriter sw)
        {
            // The write order here must match Load line for line: corporation, the areas, the
            // portal index, live ICE, dead ICE, then the scalar fields.
            sw.WriteLine(nCorporation);

            sw.WriteLine(AreaList.Count);
            foreach (ClassArea area in AreaList)
            {
                area.Save(sw);
            }
            ClassArea lastArea = AreaList.Last();
            // Writes PortalOut's position within the last area's node list. Load indexes that list
            // with this number.
            sw.WriteLine(lastArea.NodeList.FindIndex((ClassNode n)=> {return n==PortalOut;}));

            sw.WriteLine(iceList.Count);
            foreach (ClassICE icePtr in iceList)
            {
                icePtr.Save(sw);
            }

            sw.WriteLine(DeadIceList.Count);
            foreach (ClassICE icePtr in DeadIceList)
            {
                icePtr.Save(sw);
            }

            sw.WriteLine(Alert);
            sw.WriteLine(Rating);
            sw.WriteLine(TurnsUntilCrash);
            sw.WriteLine(ExternalAlarmsDeactivated);
            sw.WriteLine(backdoor);
            sw.WriteLine(IceReactivateTime);
            sw.WriteLine(PasscodeAccessed);
        }
        
        //==============================================================================
        // Load
        // -Restore a System
        //==============================================================================
        public void Load(StreamReader sr, short MajorVersion, short MinorVersion)
        {
            // nodeList is refilled here area by area, giving the same order Generate produces.
            nCorporation=int.Parse(sr.ReadLine());
            int numAreas = int.Parse(sr.ReadLine());
            while (numAreas-- > 0)
            {
                ClassArea area=new ClassArea(this);
                area.Load(sr, MajorVersion, MinorVersion);
                AreaList.Add(area);
                
				nodeList.AddRange(area.NodeList);
            }
            CPU = AreaList[0].NodeList[0];
            // This index only resolves correctly if the last area restores its nodes in the order
            // they were saved.
            PortalOut = AreaList.Last().NodeList[int.Parse(sr.ReadLine())];
            int numIce = int.Parse(sr.ReadLine());
            while (numIce-- > 0)
            {
                ClassICE iceItem = new ClassICE();
                // ICE is read after all areas, and every node in them, have been rebuilt, matching
                // the order Save writes.
                iceItem.Load(sr, MajorVersion, MinorVersion, this);
                iceList.Add(iceItem);
            }
            numIce = int.Parse(sr.ReadLine());
            while (numIce-- > 0)
            {
                ClassICE iceItem = new ClassICE();
                iceItem.Load(sr, MajorVersion, MinorVersion, this);
                DeadIceList.Add(iceItem);
            }
            // The scalar fields close the record in the order Save writes them, read back as int
            // or bool.
            Alert = int.Parse(sr.ReadLine());
            Rating = int.Parse(sr.ReadLine());
            TurnsUntilCrash = int.Parse(sr.ReadLine());
            ExternalAlarmsDeactivated = bool.Parse(sr.ReadLine());
            backdoor = bool.Parse(sr.ReadLine());
            IceReactivateTime = int.Parse(sr.ReadLine());
            PasscodeAccessed = bool.Parse(sr.ReadLine());
        }
        
		//==============================================================================
        // MarkContractNodes
        // -Mark the nodes of the contract as quest items
        //==============================================================================
        public void MarkContractNodes(ClassMatrixView View)
        {
            // Data-store contracts, including running a program on a data store, reveal each data
            // store with SubType 1 and give it the quest image. I/O contracts reveal each IO_QUEST
            // node. Any other contract, such as running a program on the CPU, marks nothing.
            if (GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_STEAL ||
                    GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_STEAL_ERASE ||
                    GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_ERASE ||
                    GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_EDIT ||
                    (GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM &&
                     GameGlobals.Character.Contract.TargetObject == ClassContract.CONTRACT_TARGETS.CT_NODE_DS))
            {
                foreach (ClassNode node in nodeList)
                {
                    if (node.NodeType == ClassNode.NODE_TYPES.NT_DS && node.SubType == 1)
                    {
                        node.Mapped = true;
                        node.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_DS_QUEST;
                    }
                }
            }
            else if (GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_DEACTIVATE_IO ||
                     GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_ACTIVATE_IO ||
                     GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_SABOTAGE_IO ||
                     (GameGlobals.Character.Contract.Type == ClassContract.CONTRACT_TYPE.CONT_RUN_PROGRAM &&
                      GameGlobals.Character.Contract.TargetObject == ClassContract.CONTRACT_TARGETS.CT_NODE_IO))
            {
                foreach (ClassNode node in nodeList)
                {
                    if (node.NodeType == ClassNode.NODE_TYPES.NT_IO && node.SubType == ClassNode.IO_QUEST)
                    {
                        node.Mapped = true;
                        node.SpecialImage = ClassNode.NODE_SPECIAL_IMAGE.NSI_IO_QUEST;
                    }
                }
            }
        }
    }
}
