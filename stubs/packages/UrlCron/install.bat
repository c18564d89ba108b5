@echo off
rem Stand-in for the real UrlCron package: registers UrlCron.exe of this folder as the UrlCron service.
sc create UrlCron binPath= "%~dp0UrlCron.exe" start= auto DisplayName= UrlCron
