/*
 * Deletes files on the connected device and returns the names whose delete command got a
 * MessageNumber of 0. internalRun picks its path from the parameters. When the language cannot use
 * wildcards for a wildcard delete, or data-file types are given, it lists the directory and
 * filters it locally: isCorrectDataFile matches data files and StringUtilities.CompareWWc matches
 * patterns. Otherwise each argument is sent as-is in its own delete command. The WaitErrors flag
 * decides whether a failed delete throws or is just left out of the result.
 */
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace com.zalrenex.wijilib.actions.impl
{
    public class DeleteFilesAction : BaseAction
    {
        private DeleteFiles _parameters;


        /// <summary>
        /// The base gets the parameters first, then they are cast to DeleteFiles, which throws for
        /// any other type.
        /// </summary>
        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (DeleteFiles)parameters;
        }

        public override object internalRun()
        {
            CommandResult result;
            string[] args = _parameters.FilesToDelete;
            List<String> deletedFiles = new List<String>();
            List<string> errorMessages = new List<String>();
            String tmp;
            bool waitError = false;
            // FileNotFound is added first when the language defines it, and waitError records
            // that; with waitError set, a MessageNumber of 1 never throws below.
            tmp = this.getCurrentLanguage().getError(ErrorsMessages.FileNotFound);
            if (!string.IsNullOrEmpty(tmp))
            {
                errorMessages.Add(tmp);
                waitError = true;
            }
            tmp = this.getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand);
            if (!string.IsNullOrEmpty(tmp))
                errorMessages.Add(tmp);
            tmp = this.getCurrentLanguage().getError(ErrorsMessages.ExecutionError);
            if (!string.IsNullOrEmpty(tmp))
                errorMessages.Add(tmp);
            tmp = this.getCurrentLanguage().getError(ErrorsMessages.Arguments);
            if (!string.IsNullOrEmpty(tmp))
                errorMessages.Add(tmp);
            string[] errorsOccurences = errorMessages.ToArray();
            DirStruct d;
            //Si le logger ne support pas l'utilisation du joker;
            if ((_parameters.IsDeleteWildcard && !this.getCurrentLanguage().canUseWildCard()) || (_parameters.DataFilesTypeInfos != null))
            {
                StartStep("GetDir");
                // The listing comes from GetDir(true). When a data directory is defined it
                // replaces that listing, and the wildcard pass further down then matches against
                // that same directory.
                d = this.GetDir(true);
                if (_parameters.DataFilesTypeInfos != null)
                {
                    if (!string.IsNullOrEmpty(getCurrentLanguage().getDataDirectory(_sensorName)))
                        d = this.GetDir(true, getCurrentLanguage().getDataDirectory(_sensorName));
                    StartStep("DeleteSpecificFiles");

                    foreach (FileStruct file in d.getFiles())
                    {
                        // A file counts as a data file if either its full name or only its
                        // file-name part passes isCorrectDataFile.
                        if ((getCurrentLanguage().isCorrectDataFile(this._sensorName, file.getName(), _parameters.DataFilesTypeInfos)) || (getCurrentLanguage().isCorrectDataFile(this._sensorName, System.IO.Path.GetFileName(file.getName()), _parameters.DataFilesTypeInfos)))
                        {
                            // The name keeps its original case in this command, as in the error
                            // message.
                            result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.delete, file.getName()), _wijiCom.ComTimeout, true, errorsOccurences);
                            if (result.MessageNumber == 0)
                                deletedFiles.Add(file.getName());
                            // A failure throws only when WaitErrors is set, and a result of 1 is
                            // excused when waitError is true; otherwise the file is simply left
                            // out of the result.
                            if (_parameters.WaitErrors && result.MessageNumber != 0)
                                if ((!waitError) || (result.MessageNumber != 1))
                                    throw _wijiCom.ExceptionFactory.getCommandException(getCurrentLanguage().getCommand(Commands.delete, file.getName()));
                        }
                    }
                }
                //Si le logger ne supporte pas les jocker
                if ((!this.getCurrentLanguage().canUseWildCard()) && (_parameters.FilesToDelete.Length > 0))
                {
                    foreach (FileStruct file in d.getFiles())
                    {
                        //Pour chaque argument.
                        foreach (string s in _parameters.FilesToDelete)
                        {
                            //On test si le pattern correspond au fichier.
                            StartStep("WildCardApply");
                            // The break after the first matching pattern means each file gets at
                            // most one delete command, even when several patterns match it.
                            if (StringUtilities.CompareWWc(s, file.getName()))
                            {
                                result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.delete, file.getName()), _wijiCom.ComTimeout, true, errorsOccurences);
                                if (result.MessageNumber == 0)
                                    deletedFiles.Add(file.getName());
                                if (_parameters.WaitErrors && result.MessageNumber != 0)
                                    if ((!waitError) || (result.MessageNumber != 1))
                                        throw _wijiCom.ExceptionFactory.getCommandException(getCurrentLanguage().getCommand(Commands.delete, file.getName()));
                                break;

                            }
                        }

                    }
                    StopSteps();
                    // Returning here keeps the patterns from also being sent as literal names by
                    // the loop below; in every other case the code falls through to that loop.
                    return deletedFiles.ToArray();
                }
            }

            //Dans tous les autres cas on delete simplement les fichier en argument.
            foreach (string s in args)
            {
                StartStep("WildCardApply");
                // Reached when no local wildcard pass ran. After a data-file pass the arguments
                // are still sent here, one delete command per argument.
                result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.delete, s), _wijiCom.ComTimeout, true, errorsOccurences);
                if (result.MessageNumber == 0)
                    deletedFiles.Add(s);
                if (_parameters.WaitErrors && result.MessageNumber != 0)
                    if ((!waitError) || (result.MessageNumber != 1))
                        throw _wijiCom.ExceptionFactory.getCommandException(getCurrentLanguage().getCommand(Commands.delete, s));
            }
            StopSteps();
            return deletedFiles.ToArray();
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            // There is one step for a wildcard delete, one for data deletion and one per argument:
            // a wildcard delete of three patterns gives 4 steps.
            if (_parameters.IsDeleteWildcard)
                steps.Add(new StepInfos(bto, j.ax(60945)));

            if (_parameters.DeleteDatas)
                steps.Add(new StepInfos(bto, j.ax(60949)));
            for (int i = 0; i < _parameters.FilesToDelete.Length; i++)
            {
                steps.Add(new StepInfos(bto, j.ax(60962)));
            }
            return steps;
        }
    }
}
