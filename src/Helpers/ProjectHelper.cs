/*
 * Static helpers that describe the running program and link controller actions to XML
 * documentation entries. GenerateControllerXml writes a reduced file in the compiler's XML
 * documentation layout from route descriptions, and MergeXmlDocuments gathers several such files
 * under one root. GetRelevantXmlNodeList then collects every member node, and FindMatchingXmlNode
 * with IsMatch picks the summary whose member name, stripped of prefix and parameter list, equals
 * a name shaped like GetBaseClassDisplayName's output. The class holds no state, so its methods
 * can be called in any order.
 */
using TelteLin.BaseRoots;
using TelteLin.SampleRoots;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace TelteLin.Helpers
{
    /// <summary>
    /// 项目帮助类
    /// </summary>
    public class ProjectHelper
    {
        /// <summary>
        /// 获取项目名称
        /// </summary>
        /// <returns></returns>
        public static string GetProjectName()
        {
            return Assembly.GetEntryAssembly().GetName().Name;
        }
        /// <summary>
        /// 获取进程名称
        /// </summary>
        /// <returns></returns>
        public static string GetProcessName()
        {
           // Returns the full path of the main module's file, not just the process name.
           return Process.GetCurrentProcess().MainModule.FileName;
        }
        /// <summary>
        /// 查询路由请求前缀
        /// </summary>
        /// <param name="apiFullName"></param>
        /// <param name="controllerName"></param>
        /// <returns></returns>
        public static string QueryRouteApiPrefix(string apiFullName,string controllerName) 
        {
           // The controller must be a whole segment, compared case-sensitively; for
           // "api/v1/User/Get" with "User" the index is 2 and the result is "api/v1".
           string[] apiSplit=apiFullName.Split('/');
           int controllerIndex=Array.IndexOf(apiSplit,controllerName);
            // Index -1 (not found) and index 0 (no segments before it) both give an empty prefix;
            // a leading slash yields an empty first segment, so "/api/User/Get" gives "/api".
            if (controllerIndex > 0) 
            {
              return string.Join("/",apiSplit.Take(controllerIndex));
            }
            return string.Empty;
        }

        #region C端调用StringSignRequest类在发起http请求时需缺省用的XML文档

        /// <summary>
        /// 生成用于客户端通过接口校验的XML文档
        /// </summary>
        /// <param name="actionDescs"></param>
        public static void GenerateControllerXml(IEnumerable<BaseRoute> actionDescs)
        {
            // Builds doc/assembly/name followed by doc/members, the same shape the compiler emits,
            // so readers of standard documentation files can load it.
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement docElement = xmlDoc.CreateElement("doc");
            xmlDoc.AppendChild(docElement);

            XmlElement assemblyElement = xmlDoc.CreateElement("assembly");
            XmlElement nameElement = xmlDoc.CreateElement("name");
            nameElement.InnerText = ProjectHelper.GetProjectName();

            assemblyElement.AppendChild(nameElement);
            docElement.AppendChild(assemblyElement);

            XmlElement membersElement = xmlDoc.CreateElement("members");
            docElement.AppendChild(membersElement);

            // Holds both "T:" and "M:" keys, so a controller's entry is written once however many
            // of its actions arrive, and a repeated action is skipped.
            HashSet<string> addedNames = new HashSet<string>();


            foreach (BaseRoute action in actionDescs)
            {
                string controllerName = "T:" + action.ControllerFullName;
                if (!addedNames.Contains(controllerName))
                {                  
                    XmlElement memberElement = xmlDoc.CreateElement("member");

                    XmlAttribute nameAttribute = xmlDoc.CreateAttribute("name");
                    nameAttribute.Value = controllerName;
                    memberElement.Attributes.Append(nameAttribute);
        
                    XmlElement summaryElement = xmlDoc.CreateElement("summary");
                    summaryElement.InnerText = action.ControllerSummary;
                    memberElement.AppendChild(summaryElement);

                    membersElement.AppendChild(memberElement);

                    addedNames.Add(controllerName);
                }


                // The parameter type list is part of the key, so overloads get separate entries,
                // e.g. "M:Ns.UserController.Get(System.Int32)".
                string apiName = $"M:{action.ControllerFullName}.{action.Display}({GetParameterTypes(action.RefMethodInfo)})";
                if (!addedNames.Contains(apiName))
                {

                    XmlElement apiMemberElement = xmlDoc.CreateElement("member");

                    XmlAttribute apiNameAttribute = xmlDoc.CreateAttribute("name");
                    apiNameAttribute.Value = apiName;
                    apiMemberElement.Attributes.Append(apiNameAttribute);

                    XmlElement apiSummaryElement = xmlDoc.CreateElement("summary");
                    apiSummaryElement.InnerText = action.DisplaySummary;
                    apiMemberElement.AppendChild(apiSummaryElement);

                    // Only parameter names are written; param and returns elements carry no text.
                    foreach (ParameterInfo param in action.RefMethodInfo.GetParameters())
                    {
                        XmlElement paramElement = xmlDoc.CreateElement("param");
                        XmlAttribute paramNameAttribute = xmlDoc.CreateAttribute("name");
                        paramNameAttribute.Value = param.Name;
                        paramElement.Attributes.Append(paramNameAttribute);
                        apiMemberElement.AppendChild(paramElement);
                    }

                    XmlElement returnsElement = xmlDoc.CreateElement("returns");
                    apiMemberElement.AppendChild(returnsElement);

                    membersElement.AppendChild(apiMemberElement);

                    addedNames.Add(apiName); 
                }
            }

            // Written under SampleHelper.BaseDir; Save replaces a file already at that path.
            string filePath = System.IO.Path.Combine(SampleHelper.BaseDir, ProjectHelper.GetProjectName() + ".ling.xml");
            xmlDoc.Save(filePath);

            LoggerHelper.WarnrningLog("=>生成精简xml注解文档:" + ProjectHelper.GetProjectName() + ".ling.xml");
        }
        /// <summary>
        /// 合并xml文档
        /// </summary>
        /// <param name="filePaths"></param>
        /// <returns></returns>
        public static XmlDocument MergeXmlDocuments(IEnumerable<string> filePaths)
        {
            // Each source file's top-level children are copied under one MergedRoot, so the result
            // can hold several assembly and members elements side by side.
            XmlDocument mergedDoc = new XmlDocument();

            XmlElement root = mergedDoc.CreateElement("MergedRoot");
            mergedDoc.AppendChild(root);

            foreach (var filePath in filePaths)
            {
                // Paths that do not exist are skipped silently; an empty input gives a document
                // with only MergedRoot.
                if (File.Exists(filePath))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Ignoring the DTD lets documents that declare one load without processing it.
                    settings.DtdProcessing = DtdProcessing.Ignore;

                    using (XmlReader reader = XmlReader.Create(filePath, settings))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(reader);

                        XmlElement docElement = doc.DocumentElement;

                        if (docElement != null)
                        {
                            foreach (XmlNode childNode in docElement.ChildNodes)
                            {
                                // Nodes from another XmlDocument must be imported before they can
                                // be appended here; the deep import copies their whole subtree.
                                XmlNode importedNode = mergedDoc.ImportNode(childNode, true);
                                root.AppendChild(importedNode);
                            }
                        }
                    }
                }
            }

            return mergedDoc;
        }
        /// <summary>
        /// 获取路由参数类型
        /// </summary>
        /// <param name="methodInfo"></param>
        /// <returns></returns>
        private static string GetParameterTypes(MethodInfo methodInfo)
        {
            ParameterInfo[] parameters = methodInfo.GetParameters();
            // No parameters gives an empty string, so the caller's name ends in "()"; otherwise
            // type full names are joined by commas with no spaces.
            if (parameters.Length == 0) return string.Empty;
            return string.Join(",", parameters.Select(p => p.ParameterType.FullName));
        }
        #endregion
        /// <summary>
        /// 获取基类控制器名称
        /// </summary>
        /// <param name="methodInfo"></param>
        /// <returns></returns>
        internal static string GetBaseClassControllerName(MethodInfo methodInfo)
        {
            Type baseClass = methodInfo.DeclaringType;
            // For a non-generic type this rebuilds FullName unchanged; for a generic one such as
            // "Ns.Repo`1[[System.Int32, ...]]" with Name "Repo`1" it cuts off the type arguments,
            // giving "Ns.Repo`1".
            int classNameIndex = baseClass.FullName.IndexOf(baseClass.Name);
            string className = baseClass.FullName.Substring(0, classNameIndex) + baseClass.Name;
            return className;
        }
        /// <summary>
        /// 获取基类控制器名称
        /// </summary>
        /// <param name="methodInfo"></param>
        /// <returns></returns>
        internal static string GetControllerName(MethodInfo methodInfo)
        {
            // Same rebuilding as above, but applied to the base type of the method's declaring
            // class.
            Type baseClass = methodInfo.DeclaringType.BaseType;
            int classNameIndex = baseClass.FullName.IndexOf(baseClass.Name);
            string className = baseClass.FullName.Substring(0, classNameIndex) + baseClass.Name;
            return className;
        }
        /// <summary>
        /// 获取基类展示名称
        /// </summary>
        /// <param name="methodInfo"></param>
        /// <returns></returns>
        internal static string GetBaseClassDisplayName(MethodInfo methodInfo)
        {
            Type baseClass = methodInfo.DeclaringType;
            int classNameIndex = baseClass.FullName.IndexOf(baseClass.Name);
            string className = baseClass.FullName.Substring(0, classNameIndex) + baseClass.Name;
            // Produces "Namespace.Class.Method", the form IsMatch reduces documentation member
            // names to.
            string displayName = className + "." + methodInfo.Name;
            return displayName;
        }
        /// <summary>
        /// 获取有关的xml节点列表(全部)
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        internal static XmlNodeList GetRelevantXmlNodeList(XmlDocument xmlDoc)
        {
            // The descendant axis finds member elements at any depth, so it works on a single
            // documentation file and on a merged one alike.
            XmlNodeList matchingNodes = xmlDoc.SelectNodes("//member");
            return matchingNodes;
        }
        /// <summary>
        /// 找到相匹配的xml节件
        /// </summary>
        /// <param name="xmlItems"></param>
        /// <param name="fullName"></param>
        /// <returns></returns>
        internal static XmlNode FindMatchingXmlNode(XmlNodeList xmlItems, string fullName)
        {
            // Returns the summary of the first matching member, or null when the name is empty,
            // nothing matches, or the matching member has no summary child.
            if (string.IsNullOrEmpty(fullName)) return null;
            foreach (XmlNode xmlItem in xmlItems)
            {
                XmlAttribute nameAttribute = xmlItem.Attributes["name"];
                if (nameAttribute != null && IsMatch(nameAttribute.Value, fullName) )
                {
                    return xmlItem.SelectSingleNode("summary");
                }
            }
            return null;
        }
        /// <summary>
        /// 判断是否匹配
        /// </summary>
        /// <param name="memberName"></param>
        /// <param name="fullName"></param>
        /// <returns></returns>
        internal static bool IsMatch(string memberName, string fullName)
        {
            // TrimStart removes any leading run of M, P and T characters, then the colon is
            // trimmed; members with other prefix letters keep them and cannot match.
            string trimmedMemberName = memberName.TrimStart('M', 'P', 'T').Trim(':');
            int parenthesisIndex = trimmedMemberName.IndexOf('(');
            // Dropping the parameter list means every overload reduces to the same name, so
            // "M:Ns.C.Get(System.Int32)" and "M:Ns.C.Get" both become "Ns.C.Get".
            if (parenthesisIndex >= 0)
            {
                trimmedMemberName = trimmedMemberName.Substring(0, parenthesisIndex);
            }
            return trimmedMemberName == fullName;
        }
    }
}
