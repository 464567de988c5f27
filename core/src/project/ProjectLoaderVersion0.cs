/*
 * Reads version-0 project and experiment files with a BinaryReader, checking a leading file
 * identifier before anything else. loadProject reads only a project's key and two dates, and
 * returns null on a bad identifier or on any exception, which it logs. loadExperiment builds an
 * ExperimentSetup in a fixed order: header, then sensors, then nodes with their stimulus contents,
 * then edges. The sensors must be read before the nodes, because sensor nodes look up sensors
 * already added to the experiment.
 */
namespace core.project {
using core;
using core.vecmath;
using core.diagnostics;
using core.util;
using core.sensors;

using System;
using System.Windows;
using System.Windows.Controls;

using System.Collections.Generic;
using System.IO;

//
//Classe utilizada para carregamento de projetos, com formato do arquivo na versão 0
//
public class ProjectLoaderVersion0 {
	private enum LoadPhase {
		Primary = 0,
		Secondary = 1,
		Tertiary = 2,
	}//enum

	//Informa o caminho completo do arquivo do projeto
	public static string getProjectFilePath(string dirName) {
		// The name of the file is the same as the one built inside loadProject.
		return Path.Combine(Serializer.PROJECT_PATH, dirName, "setup.cns");
	}//method

	//carrega um projeto do arquivo, com base no diretório informado
	public static Project loadProject(string dirName) {
		string path = Path.Combine(Serializer.PROJECT_PATH, dirName, "setup.cns");

		Project p = null;

		// The outer try also catches failures from File.Open and from the reads, so callers get
		// null instead of an exception.
		try{
		BinaryReader br = new BinaryReader(File.Open(path, FileMode.Open));

		try {
			if (br.ReadString() != ExperimentSetup.FILE_ID) {
				//formato de arquivo inválido
				return null;
			} //endif

			//lê informações gerais do arquivo
			string key = br.ReadString();
			var creationDateTime = FormatUtil.parseDate(br.ReadString());
			var lastSaveDateTime = FormatUtil.parseDate(br.ReadString());

			p = new Project(key, dirName, creationDateTime, lastSaveDateTime);
		} finally {
			br.Close();
		}//try

		}catch(Exception e) {
			Logging.error(null, LogTag.General, e.ToString());

			return null;
		}//try

		return p;
	}//method

	public static string getExperimentFilePath(DirectoryInfo s) {
		return Path.Combine(s.FullName, "setup.cns");
	}//method

	//carrega um experimento a partir do seu caminho de arquivo
	public static ExperimentSetup loadExperiment(Project project, DirectoryInfo experimentDirectory) {
		BinaryReader br = new BinaryReader(File.Open(getExperimentFilePath(experimentDirectory), FileMode.Open));

		ExperimentSetup experiment = null;

		try {
			if (br.ReadString() != ExperimentSetup.FILE_ID) {
				//formato de arquivo inválido
				return null;
			}//endif

			// The file stores its index as an Int32, and the Int32 after it is read and discarded.
			br.ReadString(); //pula o ID do experimento, que não é mais utilizado

			int fileIndex = br.ReadInt32();
			br.ReadInt32();

			experiment = new ExperimentSetup(project,
				ExperimentSetup.convertDirNameToFileName(experimentDirectory.Name, fileIndex));

			loadSensors(experiment, br);

			var nodeCount = br.ReadInt32();

			// The new experiment must start empty, because the node IDs read below are mapped onto
			// newly created nodes.
			Assert.assert(experiment.nodes.Count == 0, "Already contains nodes");

			var indexIDtoNode = new Dictionary<int, Node>();
			// The variable i is used again by the edge loop.
			var i = 0;

			for (i = 0; i<nodeCount; i++) {
				var nodeId = br.ReadInt32();
				var positionX = br.ReadDouble();
				var positionY = br.ReadDouble();
				var nodeType = br.ReadInt32();

				//cria nó
				Node n0 = null;

				switch (nodeType) {
				case 0:
					// A type-0 node has no data past its header, so continue skips both node
					// creation and the ID mapping. Edges that name this node are therefore dropped
					// later.
					continue;

				case 1:
					experiment.addNode(n0 = new NodeStart());
					break;

				case 2:
					experiment.addNode(n0 = new NodeEnd());
					break;

				case 3: {
					var stimulusName = br.ReadString();
					var stimulusKind = br.ReadInt32();
					// Exactly four bytes of stimulus data follow the kind, and they are passed to
					// loadV0 as they are.
					var stimulusData = br.ReadBytes(4);
					var stimulus = NodeStimulus.loadV0(stimulusName, stimulusKind, stimulusData, project);

					n0 = new VersionedNodeStimulus(stimulus);
					experiment.addNode(n0);

					// This Int32 is consumed even when the assert does not stop the load, so the
					// reader stays aligned with the content count.
					Assert.assert(br.ReadInt32() == 1, "Unexpected stimulus format");

					var contentCount = br.ReadInt32();
					for (var c = 0; c<contentCount; c++) {
						var left = br.ReadDouble();
						var top = br.ReadDouble();
						var right = br.ReadDouble();
						var bottom = br.ReadDouble();
						// The file stores edges, not a size. For example, left 10 and right 50
						// give a width of 40.
						var rect = new Rect2d(left, top, right - left, bottom - top);

						var width = br.ReadDouble();
						var height = br.ReadDouble();
						var scaleX = br.ReadDouble();
						var scaleY = br.ReadDouble();

						var contentType = br.ReadInt32();

						switch (contentType) {
						case 1: {
							// Text is stored as a length-prefixed byte block rather than as a
							// BinaryReader string.
							var textLength = br.ReadInt32();
							var textData = br.ReadBytes(textLength);
							var text = new StimulusContentText(rect, textData);
							text.sizePx = new Size(width, height);
							text.scale = new Point(scaleX, scaleY);
							stimulus.addContent(text);
							break;
						}
						case 2: {
							var imageFile = br.ReadString();
							Assert.assert(imageFile.StartsWith("resources"), "Invalid image file");
							// The image path is relative to the project directory and must begin
							// with "resources".
							var imagePath = Serializer.getFullPath(Path.Combine(project.dirName, imageFile));
							var imageResource = project.resources.createProjectResource(imagePath);
							var image = new StimulusContentImage(rect, imageResource, 0);
							// A boolean follows the image path and is read only to keep the reader
							// in position.
							br.ReadBoolean();
							image.sizePx = new Size(width, height);
							image.scale = new Point(scaleX, scaleY);
							stimulus.addContent(image);
							break;
						}
						case 3: {
							var videoFile = br.ReadString();
							Assert.assert(videoFile.StartsWith("resources"), "Invalid video file");
							var videoPath = Serializer.getFullPath(Path.Combine(project.dirName, videoFile));
							var videoResource = project.resources.createProjectResource(videoPath);
							var video = new StimulusContentVideo(rect, videoResource);
							video.sizePx = new Size(width, height);
							video.scale = new Point(scaleX, scaleY);
							stimulus.addContent(video);
							break;
						}
						case 4: {
							var rectangle = new StimulusContentRectangle(rect);
							rectangle.sizePx = new Size(width, height);
							rectangle.scale = new Point(scaleX, scaleY);
							stimulus.addContent(rectangle);
							break;
						}
						case 5: {
							var ellipse = new StimulusContentEllipse(rect);
							ellipse.sizePx = new Size(width, height);
							ellipse.scale = new Point(scaleX, scaleY);
							stimulus.addContent(ellipse);
							break;
						}
						case 6: {
							var aoiName = br.ReadString();
							var aoiColorID = br.ReadInt32();
							// The AOI is built with -1, and its name and color are applied after
							// construction.
							var aoi = new StimulusContentAoi(rect, -1);
							aoi.name = aoiName;
							aoi.colorID = aoiColorID;
							aoi.sizePx = new Size(width, height);
							aoi.scale = new Point(scaleX, scaleY);
							stimulus.addContent(aoi);
							break;
						}
						case 7: {
							var questionLength = br.ReadInt32();
							var questionData = br.ReadBytes(questionLength);
							var optionCount = br.ReadInt32();
							var options = new List<(string, string)>();
							for (var o = 0; o<optionCount; o++) {
								var optionKey = br.ReadString();
								var optionValue = br.ReadString();
								options.Add((optionKey, optionValue));
							}//for

							// Each question takes the next question ID from the stimulus, so IDs
							// follow the order of the file.
							var question = new StimulusContentQuestion(rect, stimulus.getNextQuestionID(), questionData, options);
							question.sizePx = new Size(width, height);
							question.scale = new Point(scaleX, scaleY);
							stimulus.addContent(question);
							break;
						}
						}//switch
					}//for

					//dados legados, lidos e ignorados
					var legacyCount = br.ReadInt32();
					// Legacy records are read only to move past them. Their layout depends on the
					// kind.
					for (var l = 0; l<legacyCount; l++) {
						var legacyKind = br.ReadInt32();

						switch (legacyKind) {
						case 2: {
							var valueCount = br.ReadInt32();
							for (var v = 0; v<valueCount; v++) {
								br.ReadInt32();
							}//for
							// Kind 2 first skips a counted list of Int32s, then goes on to the
							// kind-1 layout.
							goto case 1;
						}
						case 3:
							br.ReadInt32();
							// Kind 3 skips a single Int32, then goes on to the kind-1 layout.
							goto case 1;
						case 1: {
							var entryCount = br.ReadInt32();
							for (var en = 0; en<entryCount; en++) {
								// Each kind-1 entry is a flag, and a flag of 1 carries one more
								// Int32. For example, entries with flags 1, 0, 1 take five Int32s
								// after the count.
								if (br.ReadInt32() == 1) {
									br.ReadInt32();
								}//endif
							}//for
							break;
						}
						}//switch
					}//for
					break;
				}

				case 4: {
					// A sensor node is created only when the EL sensor was loaded by loadSensors.
					// Otherwise n0 stays null and the edges attached to it are skipped.
					var inUse = experiment.getSensorInUse(SensorEL.guid);

					if (inUse != null) {
						n0 = inUse.CreateNodeByIndex(0);
						experiment.addNode(n0);
					}//endif
					break;
				}

				default: 
					// Any node type other than 0 to 4 stops the load with an exception.
					// loadExperiment has no catch, so the exception reaches the caller.
					throw new Exception(Tx.t["unsupported_node_type"]);
				}//switch

				if (n0 != null) {
					n0.intID = nodeId;
					n0.renderPosition = new Point(positionX, positionY);

					// Dictionary.Add throws if two nodes share an ID.
					indexIDtoNode.Add(nodeId, n0);
				}//endif
			}//for

			var edgeCount = br.ReadInt32();
			for (i = 0; i<edgeCount; i++) {
				var idOut = br.ReadInt32();
				var idOutputSlot = br.ReadInt32();
				var idIn = br.ReadInt32();		

				// An edge is dropped when either end was never mapped, such as a skipped type-0
				// node or a sensor node whose sensor is absent.
				if (!indexIDtoNode.ContainsKey(idOut)) {
					continue;
				}//endif

				if (!indexIDtoNode.ContainsKey(idIn)) {
					continue;
				}//endif

				experiment.connect(indexIDtoNode[idOut], idOutputSlot, indexIDtoNode[idIn]);
			}//for
			}finally{br.Close();}//try

		return experiment;
	}//method

	private static void loadSensors(ExperimentSetup experiment, BinaryReader br) {
		var sensorCount = br.ReadInt32();
		for(int i=0; i<sensorCount; i++) {
			// Each sensor is stored as a GUID string and trimmed before Guid.Parse, which throws
			// on malformed text.
			var sensorId = br.ReadString().Trim();
			experiment.addSensor(SensorManager.getSensor(Guid.Parse(sensorId)));
		} //endfor
	}//method
}//class
}//ns
