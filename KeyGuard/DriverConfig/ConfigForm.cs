/*
 * Imports and exports a device configuration tree as XML, and lets the user clear it.
 * LoadTreeFromFile takes XML items already sorted into changes, additions and deletions. It moves
 * nodes out of branches that will be deleted, builds or reuses device nodes, and applies names,
 * addresses and params. It then rebuilds logical groups and hardware groups from the IDs it
 * collected, and only then deletes. Export runs in two passes: SaveTreeToFile writes the node tree
 * into a TExportHelper, and GetGroupsForSaveToFile must then be called with that helper to stamp
 * GroupingID, GUOAddr and CanDisarmInGUO onto the node elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using TelnoLio.Bastion.IKDv2.OPSGroup.Config;
using TLogCommonFunc = BastionCommonConst.TLogCommonFunc;

namespace DriverConfig
{
	public sealed partial class ConfigForm
	{
		/// <summary>
		/// Runs the whole import on a task. The result's Item1 is true only if no exception
		/// occurred, and Item2 tells whether anything in the tree or the hardware groups was
		/// modified. The order of the stages matters: reparenting, additions, changes, group
		/// resolution, hardware groups, then deletions last.
		/// </summary>
		public Task<Tuple<bool, bool>> LoadTreeFromFile(
			TDeviceNodeData ADevice,
			IExtConfigAsyncCallback ACallback,
			CancellationToken ACancel,
			List<TAddOrChangeItem> AChangingList,
			List<TAddOrChangeItem> AAddingList,
			List<TDeviceNodeData> ADeletingList,
			List<Tuple<int, bool>> AGUOList,
			bool AIsNeedToRename,
			bool AIsLoadConfigOnStart)
		{
			// ACancel is passed only to StartNew, so it can stop the task from starting but does
			// not interrupt a running import.
			return Task<Tuple<bool, bool>>.Factory.StartNew(() =>
			{
				var LResult = false;
				var LWasChanged = false;
				try
				{
					// The progress total is fixed here. Additions that match an existing default
					// node are counted later, when their entry is handled in the changing loop.
					var LCountOfOperations = AChangingList.Count + AAddingList.Count + ADeletingList.Count;
					var LCompletedOperationsCount = 0;
					if (ACallback != null)
						ACallback.SetProgress(LCompletedOperationsCount, LCountOfOperations);
					// Collects GroupingID values paired with the device that carries them (group
					// members).
					var LGroupUpdateList = new List<Tuple<int, TDeviceNodeData>>();
					// Collects GUOAddr values paired with the device and its CanDisarmInGUO flag.
					var LGUOUpdateList = new List<Tuple<int, TDeviceNodeData, bool>>();
					// Collects Group IDs paired with the device that owns the group. Members are
					// matched to owners after all devices exist.
					var LGroupsList = new List<Tuple<int, TDeviceNodeData>>();
					if (ADeletingList.Count > 0)
					{
						// A changed node that sits under a node about to be deleted and has a
						// target parent is moved to that parent now, so the later recursive delete
						// does not take it along.
						foreach (var LDeleting in ADeletingList)
						{
							foreach (var LChanging in AChangingList)
							{
								if (LChanging.DeviceNodeData?.Parent == LDeleting && LChanging.ParentDeviceNodeForIDs != null)
								{
									LChanging.DeviceNodeData.BSubDevice.ParentDevice = LChanging.ParentDeviceNodeForIDs.BSubDevice;
									LChanging.DeviceNodeData.Parent.Remove(LChanging.DeviceNodeData);
									LChanging.ParentDeviceNodeForIDs.Add(LChanging.DeviceNodeData);
									LChanging.ParentDeviceNodeForIDs.IsChanged = true;
									if (LChanging.ParentDeviceNodeForIDs.Parent != null)
										LChanging.ParentDeviceNodeForIDs.Parent.IsChanged = true;
									// Clearing the target stops the ID handling in the changing
									// loop from moving the same node a second time.
									LChanging.ParentDeviceNodeForIDs = null;
								}
							}
						}
					}
					for (var I = 0; I < AAddingList.Count; I++)
					{
						// Entries without DevType or Address attributes are skipped entirely and
						// do not advance the progress counter.
						if (AAddingList[I].XMLNode.Attributes != null && AAddingList[I].XMLNode.Attributes["DevType"] != null && AAddingList[I].XMLNode.Attributes["Address"] != null)
						{
							var LNeedToLoad = true;
							// A null DeviceNodeData means the parent was added in this same call.
							// The parent entry must already have been handled so that its
							// DeviceNodeData points at the new node.
							if (AAddingList[I].DeviceNodeData == null)
							{
								AAddingList[I].DeviceNodeData = AAddingList[I].ParentJustNowAddedNode.DeviceNodeData;
								for (var J = 0; J < AAddingList[I].DeviceNodeData.Count; J++)
								{
									// Looks among the parent's children for a default node with
									// the same DevType and Address. If one exists, it is reused
									// instead of building a new device from a template.
									if (AAddingList[I].DeviceNodeData[J].ParsedElement.IsDefaultNode && AAddingList[I].DeviceNodeData[J].DevType == int.Parse(AAddingList[I].XMLNode.Attributes["DevType"].Value) && AAddingList[I].DeviceNodeData[J].Addr == int.Parse(AAddingList[I].XMLNode.Attributes["Address"].Value))
									{
										AAddingList[I].DeviceNodeData = AAddingList[I].DeviceNodeData[J];
										for (var K = 0; K < AAddingList[I].XMLNode.ChildNodes.Count; K++)
										{
											var LName = AAddingList[I].XMLNode.ChildNodes[K].Name.ToLower();
											switch (LName)
											{
												case "params":
													for (var L = 0; L < AAddingList[I].XMLNode.ChildNodes[K].ChildNodes.Count; L++)
													{
														var LNode = AAddingList[I].XMLNode.ChildNodes[K].ChildNodes[L];
														if (LNode.Attributes != null && LNode.Attributes["ID"] != null)
														{
															var LParam = AAddingList[I].DeviceNodeData.GetParamByID(LNode.Attributes["ID"].Value);
															if (LParam != null)
															{
																if (LParam.Value != LNode.InnerText)
																{
																	LParam.Value = LNode.InnerText;
																	AAddingList[I].DeviceNodeData.IsChanged = true;
																}
															}
															else if (LNode.Attributes["ID"].Value == "ID")
															{
																// An "ID" param absent from the device is added
																// rather than ignored; other unknown param IDs are
																// dropped.
																AAddingList[I].DeviceNodeData.Params.Add(new TParam("ID", LNode.InnerText, "Уникальный идентификатор"));
															}
														}
													}
													// continue resumes the loop over child elements;
													// elements other than params and groups are ignored.
													continue;
												case "groups":
													for (var L = 0; L < AAddingList[I].XMLNode.ChildNodes[K].ChildNodes.Count; L++)
													{
														var LNode = AAddingList[I].XMLNode.ChildNodes[K].ChildNodes[L];
														if (LNode.Name.ToLower() == "group" && LNode.Attributes != null && LNode.Attributes["ID"] != null)
															LGroupsList.Add(new Tuple<int, TDeviceNodeData> (int.Parse(LNode.Attributes["ID"].Value), AAddingList[I].DeviceNodeData));
													}
													continue;
											}

										}
										// Inserting at the front puts the reused default node into
										// the changing loop, which runs backwards, so it is
										// handled last. There it gets its GroupingID, GUO, rename
										// and address processing.
										AChangingList.Insert(0, AAddingList[I]);
										LNeedToLoad = false;
										break;
									}
								}
							}
							if (LNeedToLoad)
							{
								// At this point DeviceNodeData is still the parent, and the
								// template is looked up among the parent's XML template children.
								var LNode = GetTemplateFromImportNode(int.Parse(AAddingList[I].XMLNode.Attributes["DevType"].Value), int.Parse(AAddingList[I].XMLNode.Attributes["Address"].Value), AAddingList[I].DeviceNodeData.ParsedElement.XMLNode);
								if (LNode != null)
								{
									LWasChanged = true;
									// The token comes from a fresh source that this method never
									// cancels, so building the device is not tied to ACancel.
									var LCancel = new CancellationTokenSource();
									var LDevName = "";
									if (AAddingList[I].XMLNode.Attributes["Name"] != null)
										LDevName = AAddingList[I].XMLNode.Attributes["Name"].Value;
									var LDevice = new TDeviceNodeData(this, AAddingList[I].DeviceNodeData, null, LNode, LCancel.Token, true, int.Parse(AAddingList[I].XMLNode.Attributes["Address"].Value), LDevName, AIsLoadConfigOnStart);
									// From here on, the entry refers to the new device rather than
									// its parent.
									AAddingList[I].DeviceNodeData = LDevice;
									if (AAddingList[I].XMLNode.Attributes["GroupingID"] != null)
										LGroupUpdateList.Add(new Tuple<int, TDeviceNodeData>(int.Parse(AAddingList[I].XMLNode.Attributes["GroupingID"].Value), LDevice));
									var LIsCanDisarm = false;
									if (AAddingList[I].XMLNode.Attributes["CanDisarmInGUO"] != null)
										LIsCanDisarm = bool.Parse(AAddingList[I].XMLNode.Attributes["CanDisarmInGUO"].Value);
									if (AAddingList[I].XMLNode.Attributes["GUOAddr"] != null)
										LGUOUpdateList.Add(new Tuple<int, TDeviceNodeData, bool>(int.Parse(AAddingList[I].XMLNode.Attributes["GUOAddr"].Value), LDevice, LIsCanDisarm));
									for (var J = 0; J < AAddingList[I].XMLNode.ChildNodes.Count; J++)
									{
										var LName = AAddingList[I].XMLNode.ChildNodes[J].Name.ToLower();
										switch (LName)
										{
											case "params":
												for (var LI = 0; LI < AAddingList[I].XMLNode.ChildNodes[J].ChildNodes.Count; LI++)
												{
													var LNode1 = AAddingList[I].XMLNode.ChildNodes[J].ChildNodes[LI];
													if (LNode1.Attributes != null && LNode1.Attributes["ID"] != null)
													{
														var LParam = LDevice.GetParamByID(LNode1.Attributes["ID"].Value);
														if (LParam != null)
														{
															if (LParam.Value != LNode1.InnerText)
															{
																LParam.Value = LNode1.InnerText;
																AAddingList[I].DeviceNodeData.IsChanged = true;
															}
														}
														else if (LNode1.Attributes["ID"].Value == "ID")
														{
															LDevice.Params.Add(new TParam("ID", LNode1.InnerText, "Уникальный идентификатор"));
														}
													}
												}
												continue;
											case "groups":
												for (var LI = 0; LI < AAddingList[I].XMLNode.ChildNodes[J].ChildNodes.Count; LI++)
												{
													var LNode1 = AAddingList[I].XMLNode.ChildNodes[J].ChildNodes[LI];
													if (LNode1.Name.ToLower() == "group" && LNode1.Attributes != null && LNode1.Attributes["ID"] != null)
														LGroupsList.Add(new Tuple<int, TDeviceNodeData>(int.Parse(LNode1.Attributes["ID"].Value), LDevice));
												}
												continue;
										}

									}
								}
								// Counted only for entries that went through template loading,
								// including those for which no template was found.
								LCompletedOperationsCount++;
								if (ACallback != null)
									ACallback.SetProgress(LCompletedOperationsCount, LCountOfOperations);
							}
						}
					}
					// Runs backwards, so entries that the adding loop inserted at index 0 are
					// processed after all the original changes.
					for (var I = AChangingList.Count - 1; I >= 0; I--)
					{
						if (AChangingList[I].XMLNode.Attributes != null && AChangingList[I].XMLNode.Attributes["GroupingID"] != null)
							LGroupUpdateList.Add(new Tuple<int, TDeviceNodeData>(int.Parse(AChangingList[I].XMLNode.Attributes["GroupingID"].Value), AChangingList[I].DeviceNodeData));
						var LIsCanDisarm = false;
						// A missing CanDisarmInGUO attribute leaves the flag false.
						if (AChangingList[I].XMLNode.Attributes["CanDisarmInGUO"] != null)
							LIsCanDisarm = bool.Parse(AChangingList[I].XMLNode.Attributes["CanDisarmInGUO"].Value);
						if (AChangingList[I].XMLNode.Attributes != null && AChangingList[I].XMLNode.Attributes["GUOAddr"] != null)
							LGUOUpdateList.Add(new Tuple<int, TDeviceNodeData, bool>(int.Parse(AChangingList[I].XMLNode.Attributes["GUOAddr"].Value), AChangingList[I].DeviceNodeData, LIsCanDisarm));
						if (AChangingList[I].ParentJustNowAddedNode != null)
							AChangingList[I].ChangeParent(AChangingList[I].ParentJustNowAddedNode.DeviceNodeData);
						if (AIsNeedToRename)
						{
							// The tree node name and the BSubDevice name are updated together so
							// they stay in sync.
							if (AChangingList[I].XMLNode.Attributes?["Name"] != null && AChangingList[I].DeviceNodeData.Name != AChangingList[I].XMLNode.Attributes["Name"].Value)
							{
								AChangingList[I].DeviceNodeData.Name = AChangingList[I].XMLNode.Attributes["Name"].Value;
								AChangingList[I].DeviceNodeData.BSubDevice.Name = AChangingList[I].DeviceNodeData.Name;
								AChangingList[I].DeviceNodeData.IsChanged = true;
								LWasChanged = true;
							}
						}
						for (var J = 0; J < AChangingList[I].XMLNode.ChildNodes.Count; J++)
						{
							var LName = AChangingList[I].XMLNode.ChildNodes[J].Name.ToLower();
							switch (LName)
							{
								case "params":
									// Group membership is cleared only when a params element is
									// present; the group resolution step refills it from the
									// collected IDs.
									AChangingList[I].DeviceNodeData.GroupedList.Clear();
									for (var K = 0; K < AChangingList[I].XMLNode.ChildNodes[J].ChildNodes.Count; K++)
									{
										var LNode = AChangingList[I].XMLNode.ChildNodes[J].ChildNodes[K];
										if (LNode.Attributes != null && LNode.Attributes["ID"] != null)
										{
											// A "Name" param renames the device only when renaming
											// is requested and the text is non-empty.
											if (LNode.Attributes["ID"].Value == "Name" && AIsNeedToRename && LNode.InnerText != "" && LNode.InnerText != AChangingList[I].DeviceNodeData.Name)
											{
												AChangingList[I].DeviceNodeData.Name = LNode.InnerText;
												AChangingList[I].DeviceNodeData.BSubDevice.Name = LNode.InnerText;
												AChangingList[I].DeviceNodeData.IsChanged = true;
												LWasChanged = true;
											}
											// An "Address" param is applied only if it parses as
											// an integer and differs, e.g. text "12" with Addr 7
											// sets both Addr and BSubDevice.Address to 12.
											if (LNode.Attributes["ID"].Value == "Address" && LNode.InnerText != AChangingList[I].DeviceNodeData.Addr.ToString() && int.TryParse(LNode.InnerText, out var LTmp))
											{
												AChangingList[I].DeviceNodeData.Addr = LTmp;
												AChangingList[I].DeviceNodeData.BSubDevice.Address = LTmp;
												AChangingList[I].DeviceNodeData.IsChanged = true;
												LWasChanged = true;
											}
											var LParam = AChangingList[I].DeviceNodeData.GetParamByID(LNode.Attributes["ID"].Value);
											// The value of an existing "ID" param is never
											// overwritten here; it is only added when missing.
											if (LParam != null && LParam.ID != "ID" && LParam.Value != LNode.InnerText)
											{
												LParam.Value = LNode.InnerText;
												AChangingList[I].DeviceNodeData.IsChanged = true;
												LWasChanged = true;
											}
											// An "ID" param entry also moves the node to its
											// target parent and takes its address and device type
											// from the entry itself.
											if (LNode.Attributes["ID"].Value == "ID")
											{
												if (AChangingList[I].DeviceNodeData.GetParamByID("ID") == null)
												{
													AChangingList[I].DeviceNodeData.Params.Add(new TParam("ID", LNode.InnerText, "Уникальный идентификатор"));
													AChangingList[I].DeviceNodeData.IsChanged = true;
													LWasChanged = true;
												}
												if (AChangingList[I].ParentDeviceNodeForIDs != null)
												{
													AChangingList[I].DeviceNodeData.BSubDevice.ParentDevice = AChangingList[I].ParentDeviceNodeForIDs.BSubDevice;
													// Parent is the old parent here, so the later
													// Parent.IsChanged marks the new parent after the
													// move.
													AChangingList[I].DeviceNodeData.Parent.Remove(AChangingList[I].DeviceNodeData);
													AChangingList[I].ParentDeviceNodeForIDs.Add(AChangingList[I].DeviceNodeData);
												}
												var LAddr = -1;
												if (int.TryParse(AChangingList[I].GetAddr(), out LAddr))
												{
													// A parsed value of -1 is treated as "no value" and
													// leaves the current address unchanged.
													if (LAddr != -1 && LAddr != AChangingList[I].DeviceNodeData.Addr)
													{
														AChangingList[I].DeviceNodeData.Addr = LAddr;
														AChangingList[I].DeviceNodeData.BSubDevice.Address = LAddr;
													}
												}
												var LDevType = -1;
												if (int.TryParse(AChangingList[I].GetDevType(), out LDevType))
												{
													if (LDevType != -1 && LDevType != AChangingList[I].DeviceNodeData.DevType)
													{
														AChangingList[I].DeviceNodeData.DevType = LDevType;
														AChangingList[I].DeviceNodeData.BSubDevice.DevType = LDevType;
														// The icon index is set to the device type number
														// itself.
														AChangingList[I].DeviceNodeData.ParsedElement.IconIndex = LDevType;
													}
												}
												AChangingList[I].DeviceNodeData.IsChanged = true;
												AChangingList[I].DeviceNodeData.Parent.IsChanged = true;
												if (AChangingList[I].ParentDeviceNodeForIDs != null)
												{
													AChangingList[I].ParentDeviceNodeForIDs.IsChanged = true;
													if (AChangingList[I].ParentDeviceNodeForIDs.Parent != null)
														AChangingList[I].ParentDeviceNodeForIDs.Parent.IsChanged = true;
												}
												LWasChanged = true;
											}
										}
									}
									continue;
								case "groups":
									for (var L = 0; L < AChangingList[I].XMLNode.ChildNodes[J].ChildNodes.Count; L++)
									{
										var LNode = AChangingList[I].XMLNode.ChildNodes[J].ChildNodes[L];
										if (LNode.Name.ToLower() == "group" && LNode.Attributes != null && LNode.Attributes["ID"] != null)
										{
											LGroupsList.Add(new Tuple<int, TDeviceNodeData>(int.Parse(LNode.Attributes["ID"].Value), AChangingList[I].DeviceNodeData));
											LWasChanged = true;
										}
									}
									continue;
							}

						}
						LCompletedOperationsCount++;
						if (ACallback != null)
							ACallback.SetProgress(LCompletedOperationsCount, LCountOfOperations);
					}

					// Each group owner gains every device whose GroupingID equals the owner's
					// Group ID, e.g. owner with Group ID 3 and two devices with GroupingID 3 gives
					// two entries.
					for (var I = 0; I < LGroupsList.Count; I++)
					{
						for (var J = 0; J < LGroupUpdateList.Count; J++)
						{
							if (LGroupsList[I].Item1 == LGroupUpdateList[J].Item1)
							{
								LGroupsList[I].Item2.GroupedList.Add(LGroupUpdateList[J].Item2);
								LWasChanged = true;
							}
						}
					}
					var LGUOChanged = false;
					var LGUOList = new List<IBHWOPSGroup>();
					// Hardware groups are synchronised only when the driver exposes group info;
					// otherwise the collected GUO addresses are discarded.
					var LGUOInfo = ADevice.Driver.OPSGroupInfo;
					if (LGUOInfo != null)
					{
						for (var I = 0; I < AGUOList.Count; I++)
						{
							IBHWOPSGroup LTmp = null;
							for (var J = 0; J < LGUOInfo.HWOPSGroupList.Count; J++)
							{
								if (LGUOInfo.HWOPSGroupList[J].Address == AGUOList[I].Item1)
								{
									LTmp = LGUOInfo.HWOPSGroupList[J];
									LGUOList.Add(LTmp);
									break;
								}
							}

							// An address with no existing hardware group gets a new group with a
							// generated name.
							if (LTmp == null)
							{
								LTmp = LGUOInfo.HWOPSGroupList.Add(AGUOList[I].Item1, AGUOList[I].Item2);
								LTmp.Name = $"Аппаратная группа {AGUOList[I].Item1}";
								LGUOList.Add(LTmp);
								LWasChanged = true;
								LGUOChanged = true;
							}
							// Membership is rebuilt from scratch from the GUOAddr values collected
							// in this import.
							LTmp.DeviceInfoList.Clear();
							for (var J = 0; J < LGUOUpdateList.Count; J++)
							{
								if (LGUOUpdateList[J].Item1 == LTmp.Address)
								{
									LTmp.DeviceInfoList.Add(LGUOUpdateList[J].Item2.BSubDevice, LGUOUpdateList[J].Item3);
									LWasChanged = true;
									LGUOChanged = true;
								}
							}
						}
						// Removes groups whose address was not requested. The loop stops before
						// index 0, so the first group in the list is never removed here.
						for (var I = LGUOInfo.HWOPSGroupList.Count - 1; I > 0; I--)
						{
							var LIsNeedRemove = true;
							for (var J = 0; J < LGUOList.Count; J++)
							{
								if (LGUOList[J].Address == LGUOInfo.HWOPSGroupList[I].Address)
								{
									LIsNeedRemove = false;
									break;
								}
							}
							if (LIsNeedRemove)
							{
								LGUOInfo.HWOPSGroupList.DeleteGroup(LGUOInfo.HWOPSGroupList[I]);
								LWasChanged = true;
								LGUOChanged = true;
							}
						}
					}
					if (LGUOChanged)
						ADevice.Driver.IsChanged = true;

					// Deletions run last, after nodes to keep have been moved out of the deleted
					// branches.
					for (var I = ADeletingList.Count - 1; I >= 0; I--)
					{
						LWasChanged = RecurseDeleteAllChilds(ADeletingList[I]) || LWasChanged;
						LCompletedOperationsCount++;
						if (ACallback != null)
							ACallback.SetProgress(LCompletedOperationsCount, LCountOfOperations);
					}
					LResult = true;
				}
				catch (Exception LE)
				{
					// On failure the changes made so far stay applied; only Item1 reports false.
					TLogCommonFunc.ErrorMes($"Ошибка в общем создателе дерева устройств: {LE.Message}");
				}
				return new Tuple<bool, bool>(LResult, LWasChanged);
			}, ACancel);
		}
		/// <summary>
		/// Returns the first direct child named Node or DefaultNode with the requested DevType. A
		/// candidate with an Address must match it, while one without an Address matches any
		/// address. E.g. children (5, addr 2) and (5, no addr) with a request of (5, 3): the first
		/// is skipped and the second returned.
		/// </summary>
		internal XmlNode GetTemplateFromImportNode(int ADevType, int AAddr, XmlNode AXMLNode)
		{
			for (var i = 0; i < AXMLNode.ChildNodes.Count; i++)
			{
				var LNode = AXMLNode.ChildNodes[i];
				if (LNode.Name == "Node" || LNode.Name == "DefaultNode")
				{
					if (LNode.Attributes["DevType"] != null && int.Parse(LNode.Attributes["DevType"].Value) == ADevType)
					{
						if (LNode.Attributes["Address"] != null)
						{
							if (int.Parse(LNode.Attributes["Address"].Value) == AAddr)
								return LNode;
							continue;
						}
						return LNode;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Removes a node and its whole subtree. It returns true if any non-default node was among
		/// them, because only those are also detached from groups and params before removal.
		/// Default nodes are removed too but do not count as a change.
		/// </summary>
		private bool RecurseDeleteAllChilds(TDeviceNodeData ADeviceNode)
		{
			var LResult = false;
			if (!ADeviceNode.ParsedElement.IsDefaultNode)
			{
				RecurseDeleteDeviceWithChildsFromGroups(ADeviceNode);
				DeleteDeviceFromParams(ADeviceNode);
				LResult = true;
			}
			// Children are visited from the end because each recursive call removes the child,
			// shifting later indices.
			for (var i = ADeviceNode.Count - 1; i >= 0; i--)
			{
				LResult = RecurseDeleteAllChilds(ADeviceNode[i]) || LResult;
			}
			if (ADeviceNode.Parent != null)
			{
				ADeviceNode.Parent.IsChanged = true;
			}
			ADeviceNode.Remove();
			return LResult;
		}

		/// <summary>
		/// First export pass. It writes Params and Node elements into a Config element and collects
		/// group owners and members, node-element pairs and hardware-group entries. Returns null on
		/// any exception.
		/// </summary>
		public Task<TExportHelper> SaveTreeToFile(TDeviceNodeData ADevice, IExtConfigAsyncCallback ACallback, CancellationToken ACancel)
		{
			return Task<TExportHelper>.Factory.StartNew(() =>
			{
				try
				{
					ACallback.SetProgress(0, 100);
					var LCount = RecurseGetCountOfNodes(ADevice);
					// The total is padded by a fixed 20 beyond the node count; the final report
					// always shows the full total.
					LCount += 20;
					var LConfig = new XElement("Config");
					var LUpdatedGroupList = new List<Tuple<int, TDeviceNodeData>>();
					var LXMLDevices = new List<Tuple<XElement, TDeviceNodeData>>();
					RecurseSaveTreeToFile(ADevice, 0, LCount, LConfig, 0, ref LUpdatedGroupList, ref LXMLDevices);
					var LGUOGroupList = new List<Tuple<int, int, bool>>();
					var LGUOInfo = ADevice.Driver.OPSGroupInfo;
					if (LGUOInfo != null && LGUOInfo.HWOPSGroupList.Count > 0)
					{
						var LGUOGroups = new XElement("GUOGroups");
						for (var i = 0; i < LGUOInfo.HWOPSGroupList.Count; i++)
						{
							LGUOGroups.Add(new XElement("GUOGroup",
								new XAttribute("Name", LGUOInfo.HWOPSGroupList[i].Name),
								new XAttribute("Addr", LGUOInfo.HWOPSGroupList[i].Address),
								new XAttribute("CanModify", LGUOInfo.HWOPSGroupList[i].CanModify)
							));
							for (var j = 0; j < LGUOInfo.HWOPSGroupList[i].DeviceInfoList.Count; j++)
							{
								// Each hardware-group member is recorded by its SDN, so the second
								// pass can find its Node element.
								LGUOGroupList.Add(new Tuple<int, int, bool>(LGUOInfo.HWOPSGroupList[i].DeviceInfoList[j].Device.SDN, LGUOInfo.HWOPSGroupList[i].Address, LGUOInfo.HWOPSGroupList[i].DeviceInfoList[j].CanDisarm));
							}
						}
						LConfig.Add(LGUOGroups);
					}
					ACallback.SetProgress(LCount, LCount);
					return new TExportHelper(LConfig, LUpdatedGroupList, LXMLDevices, LGUOGroupList);
				}
				catch (Exception LE)
				{
					TLogCommonFunc.ErrorMes($"Ошибка в {nameof(SaveTreeToFile)}: {LE.Message}");
				}
				return null;
			},ACancel);
		}
		/// <summary>
		/// Counts all descendants, excluding the node passed in, e.g. 2 children, one with 3
		/// children, gives 2 + 3 = 5.
		/// </summary>
		private int RecurseGetCountOfNodes(TDeviceNodeData ADevice)
		{
			var LResult = ADevice.Count;
			for (var i = 0; i < ADevice.Count; i++)
			{
				LResult += RecurseGetCountOfNodes(ADevice[i]);
			}
			return LResult;
		}
		private void RecurseSaveTreeToFile(
			TDeviceNodeData ADevice,
			int ACounter,
			int AMaxCount,
			XElement AXMLTree,
			int AGroupID,
			ref List<Tuple<int, TDeviceNodeData>> AGroupList,
			ref List<Tuple<XElement, TDeviceNodeData>> AXMLNodeDevicesList)
		{
			var LHasParams = false;
			var LParamNode = new XElement("Params");
			for (var i = 0; i < ADevice.Params.Count; i++)
			{
				// DevType and Address are written as attributes of the Node element, so they are
				// left out of Params.
				if (ADevice.Params[i].ID != "DevType" && ADevice.Params[i].ID != "Address")
				{
					LParamNode.Add(new XElement("Param", new XAttribute("ID", ADevice.Params[i].ID), ADevice.Params[i].Value));
					LHasParams = true;
				}
			}
			if (LHasParams)
				AXMLTree.Add(LParamNode);
			// A group owner writes one Group element with the next ID, and each member is recorded
			// with that ID. GroupingID is only stamped on the members' Node elements in the second
			// pass.
			if (ADevice.GroupedList.Count > 0)
			{
				var LGroupNode = new XElement("Groups");
				AGroupID++;
				LGroupNode.Add(new XElement("Group", new XAttribute("ID", AGroupID)));
				AXMLTree.Add(LGroupNode);
				for (var i = 0; i < ADevice.GroupedList.Count; i++)
					AGroupList.Add(new Tuple<int, TDeviceNodeData>(AGroupID, ADevice.GroupedList[i]));
			}
			for (var i = 0; i < ADevice.Count; i++)
			{
				// Each child element is added to its parent only after its own subtree has been
				// filled.
				var LNode = new XElement("Node", new XAttribute("DevType", ADevice[i].DevType), new XAttribute("Address", ADevice[i].Addr), new XAttribute("Name", ADevice[i].Name));
				AXMLNodeDevicesList.Add(new Tuple<XElement, TDeviceNodeData>(LNode, ADevice[i]));
				ACounter++;
				SetProgress(ACounter, AMaxCount);
				RecurseSaveTreeToFile(ADevice[i], ACounter, AMaxCount, LNode, AGroupID, ref AGroupList, ref AXMLNodeDevicesList);
				AXMLTree.Add(LNode);
			}
		}
		/// <summary>
		/// Second export pass. For every recorded group member and hardware-group entry, it finds
		/// the matching Node element and sets GroupingID, or GUOAddr and CanDisarmInGUO.
		/// SetAttributeValue replaces the value, so a device listed twice keeps the last value
		/// written.
		/// </summary>
		public Task<bool> GetGroupsForSaveToFile(TExportHelper AExport, TCallbackObject ACallback, CancellationToken ACancel)
		{
			return Task<bool>.Factory.StartNew(() =>
			{
				try
				{
					// Total steps are the number of (entry, node) pairs in both loops, e.g. 2
					// group entries, 1 GUO entry and 10 nodes give 30.
					var LCount = AExport.GroupList.Count * AExport.DevicesXMLNodeList.Count + AExport.GUOGroupList.Count * AExport.DevicesXMLNodeList.Count;
					var LCounter = 0;
					ACallback.SetProgress(LCounter, LCount);
					for (var I = 0; I < AExport.GroupList.Count; I++)
					{
						for (var J = 0; J < AExport.DevicesXMLNodeList.Count; J++)
						{
							if (AExport.GroupList[I].Item2 == AExport.DevicesXMLNodeList[J].Item2)
								AExport.DevicesXMLNodeList[J].Item1.SetAttributeValue("GroupingID", AExport.GroupList[I].Item1);
							// Derived from the loop indices, e.g. I = 1, J = 4 with 10 nodes gives
							// step 15.
							LCounter = I * AExport.DevicesXMLNodeList.Count + J + 1;
							ACallback.SetProgress(LCounter, LCount);
						}
					}
					// The second loop continues counting from where the first one ended.
					var LCounter1 = LCounter;
					for (var I = 0; I < AExport.GUOGroupList.Count; I++)
					{
						for (var J = 0; J < AExport.DevicesXMLNodeList.Count; J++)
						{
							// Hardware-group entries are matched by the device's SDN rather than
							// by node reference.
							if (AExport.GUOGroupList[I].Item1 == AExport.DevicesXMLNodeList[J].Item2.BSubDevice.SDN)
							{
								AExport.DevicesXMLNodeList[J].Item1.SetAttributeValue("GUOAddr", AExport.GUOGroupList[I].Item2);
								AExport.DevicesXMLNodeList[J].Item1.SetAttributeValue("CanDisarmInGUO", AExport.GUOGroupList[I].Item3);
							}
							LCounter = LCounter1 + I * AExport.DevicesXMLNodeList.Count + J + 1;
							ACallback.SetProgress(LCounter, LCount);
						}
					}
					ACallback.SetProgress(LCount, LCount);
					return true;
				}
				catch (Exception LE)
				{
					TLogCommonFunc.ErrorMes($"Ошибка в {nameof(GetGroupsForSaveToFile)}: {LE.Message}");
				}
				return false;
			}, ACancel);
		}
		private void ImportClearLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Only confirmation with Yes clears anything.
			if (MessageBox.Show($"Очистить текущую конфигурацию устройства \"{TreeView.SelectedNode.Text}\" и всех дочерних устройств?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				var LCurNode = TreeView.SelectedNode.Tag as TDeviceNodeData;
				// BeginUpdate and EndUpdate batch redraws while many nodes are removed, and
				// finally guarantees that EndUpdate runs.
				TreeView.BeginUpdate();
				try
				{
					for (var I = LCurNode.Count - 1; I >= 0; I--)
					{
						RecursiveClearAll(LCurNode[I], LCurNode[I].TreeNode);
					}
				}
				finally
				{
					TreeView.EndUpdate();
				}
				UpdateChildsFromSelectedNode();
				var LGUOInfo = LCurNode.Driver.OPSGroupInfo;
				if (LGUOInfo != null)
				{
					// Deletes every hardware group except the one at index 0.
					for (var I = LGUOInfo.HWOPSGroupList.Count - 1; I > 0; I--)
					{
						LGUOInfo.HWOPSGroupList.DeleteGroup(LGUOInfo.HWOPSGroupList[I]);
						LCurNode.Driver.IsChanged = true;
					}
				}
				// The selected device itself is kept, but all its params are reset to defaults.
				for (var I = 0; I < LCurNode.Params.Count; I++)
				{
					SetParamToDefaultValue(LCurNode.Params[I], false);
				}
				LCurNode.IsChanged = true;
				// Rebuilds the property grid from the reset params so it does not show the old
				// values.
				var	LTmpObject = new TDynamicObject(this);
				GetParamsData(LTmpObject, LCurNode);
				PropertyGrid.SelectedObject = LTmpObject;
				PropertyGrid.Site = LTmpObject.GetSite();
				ShowChildOnRightFrame();
				FillAvailableDevicesFromGroup(LCurNode, null);
				// The selected-group list is refilled from the node's current GroupedList.
				GroupSelectedListBox.BeginUpdate();
				try
				{
					GroupSelectedListBox.Items.Clear();
					for (var I = 0; I < LCurNode.GroupedList.Count; I++)
					{
						GroupSelectedListBox.Items.Add(LCurNode.GroupedList[I]);
					}
				}
				finally
				{
					GroupSelectedListBox.EndUpdate();
				}
				OnChangedData();
			}
		}
	}
}
