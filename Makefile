# make run: builds, then starts the program with stubs/ standing in for Windows' kernel32 and the
# three COM components, and this project's own registry folder as Mono's registry store.
# make test: the same for the tests, on a registry folder of their own.
STANDINS = env LD_PRELOAD=$(CURDIR)/stubs/out/libkernel32.so LD_LIBRARY_PATH=$(CURDIR)/stubs/out
XUNIT = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

run:
	$(MAKE) -C stubs
	dotnet build src
	xvfb-run -a $(STANDINS) MONO_REGISTRY_PATH=$(CURDIR)/registry mono src/bin/Debug/net48/RegisterDependencies.exe

test:
	$(MAKE) -C stubs
	dotnet build tests
	rm -rf tests/registry
	xvfb-run -a $(STANDINS) MONO_REGISTRY_PATH=$(CURDIR)/tests/registry mono $(XUNIT) tests/bin/Debug/net48/RegisterDependencies.Tests.dll
