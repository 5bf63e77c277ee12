/*
 * Loads the parameters for connection parts from two XML files at construction and looks them up
 * for a pair of connected frame elements. Every param node is grouped under a key made by joining
 * its parent-type and child-type, and a lookup builds the same key from the two elements'
 * StrTheType. A lookup returns adjusted copies for a diaphragm child, or for a column parent with
 * a beam child. Any other known pair gets the stored list, and an unknown pair throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Reinforcements.Frame
{
    public class PartParamReader
    {
        #region Properties of class

        /// <summary>
        /// Keys are parent type plus child type with no separator, so "AB"+"C" and "A"+"BC" share
        /// the key "ABC".
        /// </summary>
        private Dictionary<string, List<FrameElementConnection.AdditionalPartsParams>> connectionAddPartParams;

        private Dictionary<string, List<FrameElementConnection.AdditionalPartsParams>> connectionInlayedPartParams;

        #endregion

        #region Constructors

        /// <summary>
        /// Both files are loaded right away. A missing or malformed file makes XmlDocument.Load
        /// throw, and construction fails.
        /// </summary>
        public PartParamReader()
        {
            string xmlSourceAddParts = Utils.GetFilePath("AddParts.xml");
            string xmlSourceInlayed = Utils.GetFilePath("ColumnParts.xml");
            connectionAddPartParams = PopulatePartProperties(xmlSourceAddParts);
            connectionInlayedPartParams = PopulatePartProperties(xmlSourceInlayed);
        }
        #endregion

        #region Methods of class
        public List<FrameElementConnection.AdditionalPartsParams> GetListOfAddPartParamsOfConnection(FrameElementConnection connection)
        {
           
            return CascadeSearchOfPartParams(connectionAddPartParams, connection);
        }

        /// <summary>
        /// Same cascade as the additional-parts lookup, but over the parameters from
        /// ColumnParts.xml.
        /// </summary>
        public List<FrameElementConnection.AdditionalPartsParams> GetInlayedPartParamsByTypes(FrameElementConnection connection)
        {            
            return CascadeSearchOfPartParams(connectionInlayedPartParams, connection);
        }

        /// <summary>
        /// Checks run in order: a diaphragm child first, then a ColumnInsert parent with a beam
        /// child, otherwise the stored list. That stored list is returned itself, so a caller's
        /// changes to it persist into later lookups.
        /// </summary>
        private static List<FrameElementConnection.AdditionalPartsParams> CascadeSearchOfPartParams(Dictionary<string, List<FrameElementConnection.AdditionalPartsParams>> paramDict, FrameElementConnection connection)
        {
            string connectionKey = connection.ParentElement.StrTheType + connection.ChildElement.StrTheType;

            if (paramDict.ContainsKey(connectionKey))
            {

                // Обработка соединения диафрагмы
                if (connection.ChildElement.IsADiafragm())
                {
                    // A diaphragm child must be a BeamInsert; any other type makes this cast throw
                    // InvalidCastException.
                    BeamInsert diafragm = (BeamInsert)connection.ChildElement;
                    List<FrameElementConnection.AdditionalPartsParams> diafragmResult = new List<FrameElementConnection.AdditionalPartsParams>();
                    foreach (FrameElementConnection.AdditionalPartsParams param in paramDict[connectionKey])
                    {
                        FrameElementConnection.AdditionalPartsParams paramCopy =
                           new FrameElementConnection.AdditionalPartsParams(param);
                        // Entries aligned to the top become one part at height H. The others take
                        // their offset, count and step from the diaphragm, and the file's values
                        // are ignored.
                        if (param.AlignTop)
                        {
                            paramCopy.DistanceFromOrigin = diafragm.H;
                            paramCopy.NumParts = 1;
                            paramCopy.StepParts = 0;
                        }
                        else
                        {
                            paramCopy.DistanceFromOrigin = diafragm.BottomParts;
                            paramCopy.NumParts = diafragm.NumParts;
                            paramCopy.StepParts = diafragm.StepParts;
                        }
                        diafragmResult.Add(paramCopy);
                    }
                    return diafragmResult;

                }
                // обработка соединения консольной колонны с ригелем
                if (connection.ParentElement is ColumnInsert)
                {
                    ColumnInsert console = (ColumnInsert)connection.ParentElement;
                    if (connection.ChildElement.IsABeam())
                    {
                        BeamInsert beam = (BeamInsert)connection.ChildElement;
                        // Only the console on the side facing the beam is tested: CoDirectional uses
                        // the right console, ContrDirectional uses the left.
                        if ((connection.Direction == FrameElementConnection.RelativeDirection.CoDirectional && console.RightConsole) ||
                            (connection.Direction == FrameElementConnection.RelativeDirection.ContrDirectional && console.LeftConsole))
                        {
                            // If any console level lies within MaxAllowedDifferenceInLevels of any
                            // beam level, no parts are needed. Example: 3300 and 3310 match when
                            // the tolerance exceeds 10.
                            foreach (double consoleLevel in console.ConnectionLevels)
                            {

                                foreach (double beamLevel in beam.ConnectionLevels)
                                {
                                    if (Math.Abs(consoleLevel - beamLevel) < FrameElementConnection.MaxAllowedDifferenceInLevels) // консоль на "своем" уровне и выводится без дополнительных закладных деталей
                                    {
                                        return new List<FrameElementConnection.AdditionalPartsParams>();
                                    }
                                }
                            }
                        }
                        // Reached when the console side does not face the beam or no levels match.
                        // Top-aligned parts go 40 below the beam's H, so H 600 gives 560, and the
                        // other entries keep their file distances.
                        List<FrameElementConnection.AdditionalPartsParams> consoleBeamParams = new List<FrameElementConnection.AdditionalPartsParams>();
                        // Корректировка высотного положения детали - для опирания консоли на ригель с большим сечением.
                        foreach( FrameElementConnection.AdditionalPartsParams param in paramDict[connectionKey])
                        {
                            FrameElementConnection.AdditionalPartsParams consoleBeamParam = new FrameElementConnection.AdditionalPartsParams(param);
                            if( param.AlignTop)
                            {
                                double distFromTop = 40;
                                consoleBeamParam.DistanceFromOrigin = beam.H - distFromTop;
                            }
                            consoleBeamParams.Add(consoleBeamParam);                            
                        }
                        
                        return consoleBeamParams;
                    }
                }
                // Covers a column parent whose child is not a beam, and every other known pair.
                return paramDict[connectionKey];
            }
            // The message names the direction even though the lookup key ignores it.
            throw new Exception(String.Format("Не найдены параметры установки деталей соединения типов {0} {1} По направлению: {2}",
                                connection.ParentElement.StrTheType,
                                connection.ChildElement.StrTheType,
                                connection.Direction.ToString()));          
        }

        /// <summary>
        /// Reads every param element at any depth. A missing attribute comes back as an empty
        /// string, and a number that fails to parse leaves the value of the newly built params
        /// object unchanged.
        /// </summary>
        private Dictionary<string, List<FrameElementConnection.AdditionalPartsParams>> PopulatePartProperties(string sourceXml)
        {

            Dictionary<string, List<FrameElementConnection.AdditionalPartsParams>> result = new Dictionary<string, List<FrameElementConnection.AdditionalPartsParams>>();
            XmlDocument partsXml = new XmlDocument();
            partsXml.Load(sourceXml);
            string xpathQuery = "//param";
            foreach (XmlNode node in partsXml.SelectNodes(xpathQuery))
            {
                FrameElementConnection.AdditionalPartsParams param = new FrameElementConnection.AdditionalPartsParams();
                // родительвский тип
                string parent = GetXmlAttribute(node, "parent-type");
                param.ParentType = parent;
                // дочерний тип
                string child = GetXmlAttribute(node, "child-type");
                param.ChildType = child;
                // уд идд
                param.UID = GetXmlAttribute(node, "part-uid");
                // число элементов
                string strNumParts = GetXmlAttribute(node, "num-parts");
                int numParts = 0;
                if (int.TryParse(strNumParts, out numParts))
                {
                    param.NumParts = numParts;
                }
                // дистанция от начала привязки
                double distance = 0;
                // The attribute name is matched exactly as written here, character for character.
                string strDistance = GetXmlAttribute(node, "distance-from-оrigin");
                if (Utils.TryParse(strDistance, out distance))
                {
                    param.DistanceFromOrigin = distance;
                }
                // прилегание к верху сечения
                string strAlignTop = GetXmlAttribute(node, "align-top");
                param.AlignTop = false;
                // Only the exact lowercase "true" sets the flag; "True" or "1" leave it false.
                if (strAlignTop == @"true")
                {
                    param.AlignTop = true;
                }
                // шаг установки при нескольких экземпляров
                double stepParts = 0;
                string strStepParts = GetXmlAttribute(node, "step-parts");
                if (Utils.TryParse(strStepParts, out stepParts))
                {
                    param.StepParts = stepParts;
                }
                param.DbMark = GetXmlAttribute(node, "db-mark");
                param.TopColumn = false;
                string strTopCol = GetXmlAttribute(node, "top-column");
                if (strTopCol == @"true")
                {
                    param.TopColumn = true;
                }
                param.ColumnJoint = GetXmlAttribute(node, "column-joint");
                // Same concatenation order as the lookup key in CascadeSearchOfPartParams; nodes
                // sharing a pair are kept in file order.
                string dictionaryKey = parent + child;
                if (!result.ContainsKey(dictionaryKey))
                {
                    result.Add(dictionaryKey, new List<FrameElementConnection.AdditionalPartsParams>());
                }
                result[dictionaryKey].Add(param);                
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string for a null node or a missing attribute, so callers never receive
        /// null.
        /// </summary>
        private static string GetXmlAttribute(XmlNode node, string attributeName)
        {
            if (node == null)
            {
                return string.Empty;
            }


            XmlAttribute attribute = node.Attributes[attributeName];
            if (attribute == null)
            {
                return string.Empty;
            }
            return attribute.Value;
        }
        #endregion
    }
}
