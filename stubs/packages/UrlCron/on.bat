@echo off
rem Stand-in for the real UrlCron package: starts the UrlCron service.
net start UrlCron
